// Stand-in for the Unity engine (UnityEngine): Input and its types (Touch, TouchPhase, KeyCode, DeviceOrientation).
// Input reads what the host fed through UnityHost.Set*; key and mouse-button edges (Down/Up) compare
// the state at the start of this frame with the state at the start of the previous one (NextFrame).
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Input
    {
        internal static Touch[] fedTouches = new Touch[0];
        internal static readonly HashSet<KeyCode> fedKeys = new HashSet<KeyCode>();
        internal static readonly Dictionary<string, float> fedAxes = new Dictionary<string, float>();
        internal static Vector3 fedAcceleration;
        internal static DeviceOrientation fedOrientation = DeviceOrientation.Unknown;
        internal static string[] fedJoysticks = new string[0];

        static HashSet<KeyCode> keysNow = new HashSet<KeyCode>(), keysBefore = new HashSet<KeyCode>();
        static bool mouseNow, mouseBefore;

        // Called by UnityHost.Step at the start of every frame.
        internal static void NextFrame()
        {
            HashSet<KeyCode> t = keysBefore;
            keysBefore = keysNow;
            keysNow = t;
            keysNow.Clear();
            keysNow.UnionWith(fedKeys);
            mouseBefore = mouseNow;
            mouseNow = simulateMouseWithTouches && System.Array.Exists(fedTouches, t => t.phase != TouchPhase.Ended && t.phase != TouchPhase.Canceled);
        }

        internal static void Clear()
        {
            fedTouches = new Touch[0];
            mouseNow = mouseBefore = false;
            fedKeys.Clear();
            keysNow.Clear();
            keysBefore.Clear();
            fedAxes.Clear();
            fedAcceleration = Vector3.zero;
            fedOrientation = DeviceOrientation.Unknown;
        }

        // As in Unity (on by default): a touch also reports mouse button 0 down at its position.
        public static bool simulateMouseWithTouches = true;

        public static Touch[] touches { get { return (Touch[])fedTouches.Clone(); } }
        public static int touchCount { get { return fedTouches.Length; } }
        public static Vector3 mousePosition { get { return simulateMouseWithTouches && fedTouches.Length > 0 ? (Vector3)fedTouches[0].position : Vector3.zero; } }
        public static Vector3 acceleration { get { return fedAcceleration; } }
        public static DeviceOrientation deviceOrientation { get { return fedOrientation; } }

        // Only the left button (0) is fed.
        public static bool GetMouseButton(int button) { return button == 0 && mouseNow; }
        public static bool GetMouseButtonDown(int button) { return button == 0 && mouseNow && !mouseBefore; }

        public static bool GetKey(KeyCode key) { return keysNow.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return keysNow.Contains(key) && !keysBefore.Contains(key); }
        public static bool GetKeyUp(KeyCode key) { return !keysNow.Contains(key) && keysBefore.Contains(key); }

        // No smoothing: both give the fed value (0 when none).
        public static float GetAxis(string axisName)
        {
            // An axis name that was never fed gives 0 here, where Unity throws an
            // ArgumentException for an axis not set up in its Input Manager.
            float v;
            return fedAxes.TryGetValue(axisName, out v) ? v : 0f;
        }

        public static float GetAxisRaw(string axisName) { return GetAxis(axisName); }

        // The controllers the host connected (UnityHost.SetJoystickNames).
        public static string[] GetJoystickNames() { return (string[])fedJoysticks.Clone(); }
    }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public TouchPhase phase { get; set; }
    }

    public enum TouchPhase
    {
        Began = 0,
        Moved = 1,
        Stationary = 2,
        Ended = 3,
        Canceled = 4
    }

    public enum DeviceOrientation
    {
        Unknown = 0,
        Portrait = 1,
        PortraitUpsideDown = 2,
        LandscapeLeft = 3,
        LandscapeRight = 4,
        FaceUp = 5,
        FaceDown = 6
    }

    public enum KeyCode
    {
        None = 0,
        Backspace = 8,
        Tab = 9,
        Return = 13,
        Escape = 27,
        Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127,
        UpArrow = 273,
        DownArrow = 274,
        RightArrow = 275,
        LeftArrow = 276,
        RightShift = 303,
        LeftShift = 304,
        RightControl = 305,
        LeftControl = 306,
        RightAlt = 307,
        LeftAlt = 308,
        Mouse0 = 323, Mouse1, Mouse2,
        JoystickButton0 = 330, JoystickButton1, JoystickButton2, JoystickButton3, JoystickButton4,
        JoystickButton5, JoystickButton6, JoystickButton7, JoystickButton8, JoystickButton9,
        JoystickButton10, JoystickButton11, JoystickButton12, JoystickButton13, JoystickButton14,
        JoystickButton15, JoystickButton16, JoystickButton17, JoystickButton18, JoystickButton19
    }
}
