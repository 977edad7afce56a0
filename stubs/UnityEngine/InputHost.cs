// Stand-in for the Unity engine (UnityEngine): the host's input, platform, screen and files part of UnityHost.
// The example and the tests play the device with it; nothing in src/ calls it.
using System.Collections.Generic;

namespace UnityEngine
{
    public static partial class UnityHost
    {
        // Application.OpenURL appends here.
        public static readonly List<string> OpenedUrls = new List<string>();

        public static void SetScreen(int width, int height)
        {
            Screen.pixelWidth = width;
            Screen.pixelHeight = height;
        }

        public static void SetPlatform(RuntimePlatform platform)
        {
            Application.platform = platform;
        }

        public static void SetPersistentDataPath(string path)
        {
            Application.persistentPath = path;
        }

        // Held as given until the next call.
        public static void SetTouches(params Touch[] touches)
        {
            Input.fedTouches = (Touch[])touches.Clone();
        }

        public static void SetKey(KeyCode key, bool down)
        {
            if (down)
                Input.fedKeys.Add(key);
            else
                Input.fedKeys.Remove(key);
        }

        public static void SetAxis(string axis, float value)
        {
            Input.fedAxes[axis] = value;
        }

        public static void SetAcceleration(Vector3 acceleration)
        {
            Input.fedAcceleration = acceleration;
        }

        // The connected controllers, as Input.GetJoystickNames reports them; kept by Reset.
        public static void SetJoystickNames(params string[] names)
        {
            Input.fedJoysticks = (string[])names.Clone();
        }

        public static void SetDeviceOrientation(DeviceOrientation orientation)
        {
            Input.fedOrientation = orientation;
        }

        // Clears all fed input but the connected controllers; called by Reset.
        internal static void ResetInput()
        {
            Input.Clear();
        }
    }
}
