/// <summary>
/// Sends named analytics events through GoogleAnalytics.LogEvent under four categories: Purchase,
/// Install, Button and Level. Each public method fixes the category and the action. Share and
/// level-start events use the current level id as label, which is empty when there is no
/// MainScript. Completion events use the save entry's id as label and its winPoints as value. All
/// other events send an empty label and the value 0.
/// </summary>
public static class GoogleAnalyticsHandler
{
    const string Purchase = "Purchase", Button = "Button", Level = "Level", Install = "Install";

    static void Send(string category, string action, string label = "", long value = 0)
    {
        GoogleAnalytics.LogEvent(category, action, label, value);
    }

    static string CurrentLevel
    {
        get { return MainScript.instance ? MainScript.instance.CurrentLevelId.ToString() : ""; }
    }

    public static void BoughtFullVersionAfterDemo() { Send(Purchase, "BoughtFullVersionAfterDemo"); }
    public static void LinkedToFullVersion() { Send(Purchase, "LinkedToFullVersion"); }
    public static void InformAboutPiratedVersion() { Send(Install, "Pirated"); }
    public static void InformAboutLegitPurchase() { Send(Install, "Legit"); }

    public static void OffsetButtonClicked() { Send(Button, "Offset"); }
    public static void GameCenterButtonClicked() { Send(Button, "GameCenter"); }
    public static void SoundButtonClicked() { Send(Button, "Sound"); }
    public static void SendReplayKitButtonClicked() { Send(Button, "ReplayKit"); }
    public static void SendShareButtonClicked() { Send(Button, "Share", CurrentLevel); }

    public static void SendLevelStarted() { Send(Level, "Started", CurrentLevel); }
    public static void SendLevelCompletion(XMLSaveEntry entry) { Send(Level, "Completed", entry.id.ToString(), entry.winPoints); }
    public static void SendUniqueLevelCompletion(XMLSaveEntry entry) { Send(Level, "CompletedFirstTime", entry.id.ToString(), entry.winPoints); }
}
