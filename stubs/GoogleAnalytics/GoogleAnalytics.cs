// Stand-in for the Google Analytics service (not rebuilt): StartTracking switches tracking on; every event is logged via
// Debug.Log, marked when not tracked.
using UnityEngine;

public static class GoogleAnalytics
{
    public struct Event
    {
        public string Category, Action, Label;
        public long Value;

        public override string ToString()
        {
            return Category + "/" + Action + "/" + Label + "/" + Value;
        }
    }

    public static bool Tracking;

    public static void StartTracking()
    {
        Tracking = true;
        Debug.Log("Google Analytics: tracking started");
    }

    public static void LogEvent(string category, string action, string label, long value)
    {
        Event e = new Event { Category = category, Action = action, Label = label, Value = value };
        Debug.Log("Google Analytics event: " + e + (Tracking ? "" : " (not tracking)"));
    }
}
