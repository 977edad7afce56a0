// Stand-in for the Unity engine (UnityEngine): Debug logging. Prints to the console and raises
// Application.logMessageReceived with the message, a stack trace and the LogType.
using System;

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message) { Write(LogType.Log, message); }
        /// <summary>
        /// The context object is ignored here; in Unity it only links the console entry to that
        /// object.
        /// </summary>
        public static void Log(object message, Object context) { Write(LogType.Log, message); }
        public static void LogWarning(object message) { Write(LogType.Warning, message); }
        public static void LogWarning(object message, Object context) { Write(LogType.Warning, message); }
        public static void LogError(object message) { Write(LogType.Error, message); }
        public static void LogError(object message, Object context) { Write(LogType.Error, message); }

        public static void LogException(Exception exception)
        {
            string condition = exception.GetType().Name + ": " + exception.Message;
            Console.Out.WriteLine("Exception: " + condition + Environment.NewLine + exception.StackTrace);
            Application.CallLogCallback(condition, exception.StackTrace ?? "", LogType.Exception);
        }

        static void Write(LogType type, object message)
        {
            string text = message == null ? "Null" : message.ToString();
            string prefix = type == LogType.Warning ? "Warning: " : type == LogType.Error ? "Error: " : "";
            Console.Out.WriteLine(prefix + text);
            if (Application.HasLogCallback)
                Application.CallLogCallback(text, new System.Diagnostics.StackTrace(2, false).ToString(), type);
        }
    }
}
