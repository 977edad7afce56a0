/*
 * Shares a screenshot with a randomly built caption. A click writes the screenshot to the
 * persistent data path, shows it in the preview made in Start, and hands the caption and file path
 * to Diffusion. HidePreview hides that preview and destroys the screenshot texture.
 */
using UnityEngine;

public class ShareButton : MenuIcon
{
    const int sequenceLength = 8;

    private IconHandler icon;
    GameObject preview;
    public GameObject screenshotPreview;
    RenderTexture screenshot;

    string[] unicodeCharacters = { "☆", "♥", "🏆", "👍", "🎮" };

    string[] sequences = {
        "aabaa url aabaa",
        "ababa url ababa",
        "aaa url aaa",
        "aba url aba"
    };

    string[] url = {
        "shapegame.example",
        "Ellipsis - Touch. Explore. Survive.",
        "#EllipsisGame",
        "#PlayEllipsis"
    };
    
    protected override void Start () 
    {
        base.Start();

        preview = Instantiate(screenshotPreview);
        preview.SetActive(false);
    }

    public override bool Condition()
    {
        return false;
    }
    
    /// <summary>
    /// Adapter with the signature of a completion callback; the platform argument is ignored.
    /// </summary>
    public void HidePreviewOnCompletion(DiffusionPlatform dp) {
        HidePreview();
    }

    public void HidePreview() {
        Debug.Log("Hide screenshot preview");
        preview.SetActive(false);

        Destroy(screenshot);
    }

    public override void ButtonClicked()
    {
        string dataPath = Application.persistentDataPath + "/user-screenshot.png";

        screenshot = ScreenshotCamera.instance.TakeShareableScreenshot(dataPath, true);

        preview.GetComponent<ScreenshotPreview>().Setup(screenshot);
        
        string sequence = CreateSequence();
        Debug.Log(sequence);

        Diffusion.instance.Share(sequence, null, dataPath);  

        GoogleAnalyticsHandler.SendShareButtonClicked();
    }

    string RandomUrl() {
        return url[Random.Range(0, url.Length)];
    }

	/// <summary>
	/// Fills a random template: every 'a' becomes one random symbol and every 'b' another, which
	/// may be the same one. The url text is put in last, so any letters a and b inside it are not
	/// replaced. For template "aba url aba" with symbols X and Y, the result is "XYX &lt;text&gt;
	/// XYX".
	/// </summary>
	string CreateSequence() {
        string selectedSequence = sequences[Random.Range(0, sequences.Length)];
        string unicode1 = RandomUnicode();
        string unicode2 = RandomUnicode();

        selectedSequence = selectedSequence.Replace("a", unicode1);
        selectedSequence = selectedSequence.Replace("b", unicode2);
        selectedSequence = selectedSequence.Replace("url", RandomUrl());

        return selectedSequence;
    }

    string RandomUnicode() {
        return unicodeCharacters[Random.Range(0, unicodeCharacters.Length)];
    }
}
