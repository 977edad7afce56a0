// Stand-in for the Unity engine (UnityEngine): Screen, ScreenOrientation, SleepTimeout.
// The size is set by the host (UnityHost.SetScreen); default 1024 x 768, landscape.
namespace UnityEngine
{
    public static class Screen
    {
        internal static int pixelWidth = 1024, pixelHeight = 768;

        public static int width { get { return pixelWidth; } }
        public static int height { get { return pixelHeight; } }
        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
    }

    public enum ScreenOrientation
    {
        Unknown = 0,
        Portrait = 1,
        PortraitUpsideDown = 2,
        LandscapeLeft = 3,
        LandscapeRight = 4,
        AutoRotation = 5
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }
}
