using UnityEngine;

// Size class of the device's screen: tablets have a squarer screen (aspect below 3:2),
// among phones the small ones (shorter side up to 640 px) get a closer zoom.
public class DeviceInfo
{
    public enum ScreenSizeType
    {
        Small,
        Phone,
        Tablet
    }

    private const float phoneAspectRatio = 1.5f;
    private const int smallScreenShorterSide = 640;

    public ScreenSizeType ScreenSize
    {
        get
        {
            int shorter = Mathf.Min(Screen.width, Screen.height);
            int longer = Mathf.Max(Screen.width, Screen.height);
            if ((float)longer / shorter < phoneAspectRatio)
                return ScreenSizeType.Tablet;
            return shorter <= smallScreenShorterSide ? ScreenSizeType.Small : ScreenSizeType.Phone;
        }
    }

    public override string ToString()
    {
        return "Device: " + Screen.width + "x" + Screen.height + ", screen size " + ScreenSize;
    }
}
