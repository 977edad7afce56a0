// Stand-in for the Unity engine (UnityEngine): SystemInfo of the stand-in device.
namespace UnityEngine
{
    public static class SystemInfo
    {
        public static string deviceModel { get { return "Stand-in device"; } }
        public static bool supportsRenderTextures { get { return true; } }
        public static bool supportsVibration { get { return true; } }
    }
}
