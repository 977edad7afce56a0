// Stand-in for the Diffusion native-sharing asset (Lost Polygon) (Diffusion): no share sheet opens;
// the last share is recorded. The tree holds the asset's DiffusionPlatform enum itself.
public class Diffusion
{
    static Diffusion current;

    // Made on first use; the host may set a fresh one.
    public static Diffusion instance
    {
        get { return current ?? (current = new Diffusion()); }
        set { current = value; }
    }

    public string LastMessage { get; private set; }
    public string LastImagePath { get; private set; }

    public void Share(string message, string url, string imagePath)
    {
        LastMessage = message;
        LastImagePath = imagePath;
    }
}
