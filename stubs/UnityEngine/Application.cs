// Stand-in for the Unity engine (UnityEngine): Application (folders, licence check, platform, URLs, log callback),
// SystemLanguage, LogType and RuntimePlatform.
using System.IO;

namespace UnityEngine
{
    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;

        internal static string persistentPath;

        // A real folder: the host's (UnityHost.SetPersistentDataPath) or <temp>/AliveInMaze.
        public static string persistentDataPath
        {
            get
            {
                if (persistentPath == null)
                    persistentPath = Path.Combine(Path.GetTempPath(), "AliveInMaze");
                Directory.CreateDirectory(persistentPath);
                return persistentPath;
            }
        }

        // The game's data folder: <persistentDataPath>/Data.
        public static string dataPath
        {
            get
            {
                // Unlike Unity, where dataPath is the build's own data folder, this one is created
                // under persistentDataPath.
                string path = Path.Combine(persistentDataPath, "Data");
                Directory.CreateDirectory(path);
                return path;
            }
        }

        // The stand-in is no genuine build: the game's piracy check stays in force.
        public static bool genuine { get { return false; } }
        public static bool genuineCheckAvailable { get { return true; } }

        // The stand-in has no editor: it is always playing.
        public static bool isPlaying { get { return true; } }

        // The device the game runs on: the host's (UnityHost.SetPlatform), an iPhone until it sets one.
        public static RuntimePlatform platform { get; internal set; } = RuntimePlatform.IPhonePlayer;

        /// <summary>
        /// Always English here, while Unity reports the device's language.
        /// </summary>
        public static SystemLanguage systemLanguage { get { return SystemLanguage.English; } }
        public static int targetFrameRate { get; set; } = -1;

        public static void OpenURL(string url)
        {
            UnityHost.OpenedUrls.Add(url);
            Debug.Log("OpenURL: " + url);
        }

        // Nothing is drawn, so no image is written.
        public static void CaptureScreenshot(string filename, int superSize)
        {
        }

        internal static void CallLogCallback(string condition, string stackTrace, LogType type)
        {
            LogCallback handler = logMessageReceived;
            if (handler != null)
                handler(condition, stackTrace, type);
        }

        internal static bool HasLogCallback { get { return logMessageReceived != null; } }

        // Unsubscribes the handlers of destroyed objects (UnityHost.Reset: their scenes are gone).
        internal static void DropDestroyedLogCallbacks()
        {
            if (logMessageReceived == null)
                return;
            foreach (LogCallback handler in logMessageReceived.GetInvocationList())
                if (handler.Target is Object && ((Object)handler.Target).m_Destroyed)
                    logMessageReceived -= handler;
        }
    }

    public enum LogType
    {
        Error = 0,
        Assert = 1,
        Warning = 2,
        Log = 3,
        Exception = 4
    }

    public enum RuntimePlatform
    {
        IPhonePlayer = 8,
        tvOS = 31
    }

    public enum SystemLanguage
    {
        Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch,
        English, Estonian, Faroese, Finnish, French, German, Greek, Hebrew, Hungarian, Icelandic,
        Indonesian, Italian, Japanese, Korean, Latvian, Lithuanian, Norwegian, Polish, Portuguese, Romanian,
        Russian, SerboCroatian, Slovak, Slovenian, Spanish, Swedish, Thai, Turkish, Ukrainian, Vietnamese,
        ChineseSimplified, ChineseTraditional, Unknown
    }
}
