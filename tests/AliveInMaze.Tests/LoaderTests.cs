// Issue 10, items 1-4 and 9: the loader, iCloud, the logs, the player controllers and telemetry.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class LoaderTests
{
    // The messages logged while `run` runs.
    internal static List<string> Logged(Action run)
    {
        var logs = new List<string>();
        // Only the message text is kept; the stack trace and log type are dropped.
        Application.LogCallback grab = (message, stack, type) => logs.Add(message);
        Application.logMessageReceived += grab;
        // The finally block unhooks the callback even when `run` throws, so later tests do not
        // keep filling a list nobody reads.
        try { run(); }
        finally { Application.logMessageReceived -= grab; }
        return logs;
    }

    // Level 001 with its gate open at once (start (-10,0), gate (10,0)) and an enemy above the start.
    static void OpenLevel()
    {
        var l = Scenes.AddLevel(1, "Open", new Vector2(-10, 0), Vector2.zero);
        Scenes.AddGate(l, new Vector2(10, 0), 0);
        // Seven units above the start: the death test steers the dot to (-10,7) to run into it.
        Scenes.AddEnemy(l, new Vector2(-10, 7), 1);
    }

    [Fact]
    public void LoaderFadesItsBarWaitsForICloudStartsTrackingThenActivatesTheGame()
    {
        // Cleared first so the loop can record the first frame on which tracking turns on.
        GoogleAnalytics.Tracking = false;
        // The extremes start at the opposite ends, so any observed scale or alpha replaces them.
        float widest = 0, faintest = 1;
        // -1 marks an event not yet seen; each is recorded only once.
        int frame = 0, barGone = -1, screenGone = -1, tracked = -1;
        var logs = Logged(() =>
        {
            Scenes.Content = Scenes.DefaultContent;
            Program.Launch();
            Finger.Frames(1);                                       // scene 0 is built at the end of the first frame
            var bar = Scenes.Loader.progressBar.GetComponent<SpriteRenderer>();
            var screen = Scenes.Loader.loadingScreen;
            // The loop ends when the active scene leaves the loader, so `frame` then holds the
            // frame the game became active, or 300 if it never did.
            for (; frame < 300 && SceneManager.GetActiveScene().name == "Loader"; frame++)
            {
                // A destroyed Unity object converts to false, so the same reference tells live
                // from destroyed.
                if (bar)
                {
                    widest = Math.Max(widest, bar.transform.localScale.x);
                    faintest = Math.Min(faintest, bar.color.a);
                }
                else if (barGone < 0) barGone = frame;              // faded out, then destroyed
                if (!screen && screenGone < 0) screenGone = frame;
                if (GoogleAnalytics.Tracking && tracked < 0) tracked = frame;
                Finger.Frames(1);
            }
        });

        Assert.Equal("Game", SceneManager.GetActiveScene().name);
        Assert.True(MainScript.instance);
        Assert.True(widest > 5, "the progress bar did not grow: " + widest);
        Assert.True(faintest < 0.1f, "the progress bar did not fade: " + faintest);
        // Checks the order of events. For example, bar gone at 40, screen at 60, tracking at 60
        // and game at 61 passes; tracking may start on the same frame the screen goes, but not
        // earlier.
        Assert.True(0 < barGone && barGone < screenGone && screenGone <= tracked && tracked < frame,
            "bar gone " + barGone + ", screen gone " + screenGone + ", tracking " + tracked + ", game " + frame);
        // In this test world iCloud fails, and the loader still finishes at once without logging
        // that it waits.
        Assert.Equal(iCloudHandler.State.Failure, iCloudHandler.instance.connectionState);
        Assert.Equal(iCloudHandler.State.Failure, iCloudHandler.instance.playerIdDataState);
        Assert.Contains("iCloud finished after 0 seconds", logs);
        Assert.DoesNotContain("Waiting for iCloud", logs);
        Assert.Contains("Development build is valid for 45 more days", logs);
    }

    [Fact]
    public void ICloudSavesLoadsAndDeletesLevelsThroughTheKeyValueStore()
    {
        Launch.Game();
        var cloud = iCloudHandler.instance;
        var store = iCloudManager.instance.Values;
        // Both stores are emptied so the assertions see only this test's writes.
        store.Clear();
        ISN_CloudKit.Instance.PrivateDB.Records.Clear();
        string saves = File.ReadAllText(SaveAndLoad.levelPath);

        cloud.SaveLevel(SaveAndLoad.levelPath);
        Assert.Equal(saves, store["levels"]);
        // With byte values the same save text is stored as UTF-8 bytes instead of a string.
        cloud.SaveLevel(SaveAndLoad.levelPath, saveByteValues: true);
        Assert.Equal(saves, System.Text.Encoding.UTF8.GetString((byte[])store["levels"]));

        // Deleting leaves an empty string under "levels" rather than removing the key.
        cloud.DeleteSaves();
        Assert.Equal("", store["levels"]);
        cloud.SaveLevel(SaveAndLoad.levelPath + ".missing");       // no offline saves: nothing to send
        Assert.Equal("", store["levels"]);
        cloud.SaveBytes("levels.xml", new byte[] { 1 });            // iCloud failed in Start: no record
        Assert.Empty(ISN_CloudKit.Instance.PrivateDB.Records);
        // A record is written only while the connection counts as successful; the state is put
        // back to Failure afterwards. "AQI=" is the Base64 form of the bytes 1, 2.
        cloud.connectionState = iCloudHandler.State.Success;
        cloud.SaveBytes("levels.xml", new byte[] { 1, 2 });
        Assert.Equal("AQI=", ISN_CloudKit.Instance.PrivateDB.Records["levels.xml"].GetObject("Data"));
        cloud.connectionState = iCloudHandler.State.Failure;
    }

    [Fact]
    public void LogSaverKeepsErrorsFirstTrimsTheLogAndSendLogMailsItWithDebugInfo()
    {
        // A fresh temp directory means the 1500-line log written next is the only earlier content.
        string data = Path.Combine(Path.GetTempPath(), "aliveinmaze-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(data);
        string log = Path.Combine(data, "log.txt");
        File.WriteAllLines(log, Enumerable.Range(0, 1500).Select(i => "old " + i));
        Launch.Game(null, data);
        Debug.LogError("Test error");                               // logged after the launch's messages, it goes first

        var lines = File.ReadAllLines(log);
        Assert.Equal(SystemInfo.deviceModel + ", error: Test error", lines[0]);
        int removed = Array.FindIndex(lines, l => l.EndsWith("Removed older entries"));   // glued to the error block above it
        Assert.True(removed > 0);
        // After the marker, lines "old 500" through "old 1499" remain: 1000 lines kept, so the
        // oldest 500 were dropped.
        Assert.Equal("old 500", lines[removed + 1]);
        Assert.Equal("old 1499", lines[removed + 1000]);
        Assert.DoesNotContain("old 499", lines);

        var info = Scenes.Add<DebugInfo>(new GameObject("DebugInfo"));
        // Two frames let the new component start before its state is read.
        Finger.Frames(2);
        Assert.False(info.enabled);                                 // hidden unless forced visible
        Assert.StartsWith(VersionNumber.BuildDate + ", v: " + VersionNumber.Version, info.BuildInfo);
        Assert.EndsWith(", Id: " + MainScript.instance.UserId + ", Level: First Steps, Scene: Game", info.LevelInfo);

        UnityHost.OpenedUrls.Clear();
        LogSaver.instance.SendLog();                                // mail sending is off by default
        Assert.Empty(UnityHost.OpenedUrls);
        LogSaver.sendingMailEnabled = true;                         // the developer menu's switch
        try
        {
            LogSaver.instance.SendLog(error: true);
            // Only the error mail is sent, because a second mail within 50 seconds is suppressed;
            // Assert.Single checks this.
            LogSaver.instance.SendLog();                            // at most one mail in 50 s
        }
        finally { LogSaver.sendingMailEnabled = false; }
        string url = Assert.Single(UnityHost.OpenedUrls);
        // An error send adds "(Exception)" to the subject.
        Assert.StartsWith("mailto:contact@studio.example?subject=" + WWW.EscapeURL("Log of user " + MainScript.instance.UserId + "(Exception)") + "&body=", url);
        // EscapeURL writes spaces as '+', so they are turned back into spaces before unescaping.
        string body = Uri.UnescapeDataString(url.Substring(url.IndexOf("&body=") + 6).Replace('+', ' '));
        Assert.StartsWith(info.BuildInfo + "\n" + info.LevelInfo + "\n\n" + SystemInfo.deviceModel + ", error: ", body);
    }

    [Fact]
    public void AfterTwoRelaunchesAMessageIsWrittenToTheLogOnce()
    {
        string data = Launch.Game();
        Launch.Run("relaunch");
        Launch.Until("Alive");
        Launch.Run("relaunch");
        Launch.Until("Alive");
        Debug.Log("Logged in the third launch");
        // The message must appear exactly once, so relaunching must not register the log writer a
        // second time.
        Assert.Single(File.ReadAllLines(Path.Combine(data, "log.txt")), l => l == "Logged in the third launch");
    }

    [Fact]
    public void DeathAndWinAreWrittenToTheOfflineLogAndNothingIsSent()
    {
        string data = Launch.Game(OpenLevel);
        MainScript.instance.sendAnonymousData = true;               // the player allows it; WebUtility's own flag stays off
        var logs = Logged(() =>
        {
            // The first run drives the dot into the enemy at (-10,7) and waits for death; the
            // second, after respawning, drives it to the open gate at (10,0) and waits for the
            // map.
            Program.Run("touchdot");
            Finger.Frames(75);
            Program.Run("move", "-10", "7", "20");
            Launch.Until("Dying", 120);
            Finger.Release();
            Launch.Until("Alive");
            Program.Run("touchdot");
            Finger.Frames(75);
            Program.Run("move", "10", "0", "40");
            Finger.Frames(10);
            Finger.Release();
            Launch.Until("map", 1800);
        });

        // Field 0 is skipped; fields 1 to 3 hold the user id, level number and event.
        var lines = File.ReadAllLines(Path.Combine(data, SaveLogFile.fileName)).Select(l => l.Split(';')).ToList();
        Assert.Equal(2, lines.Count);
        string uid = MainScript.instance.UserId.ToString();
        Assert.Equal(new[] { uid, "1", "DEATH" }, lines[0].Skip(1).Take(3));
        Assert.Equal(new[] { uid, "1", "WIN" }, lines[1].Skip(1).Take(3));
        var entry = SaveAndLoad.GetSaveEntry(1);
        // In the win line, field 4 holds the level's win points and field 6 the death count.
        Assert.Equal(entry.winPoints.ToString(), lines[1][4]);
        Assert.Equal("1", lines[1][6]);                             // one death before the win
        // Both events must stay offline: no send or web response message appears.
        Assert.DoesNotContain(logs, l => l.StartsWith("Sending ") || l.StartsWith("Web response"));
    }

    // Launches through the start with the given command-line options, on CONTENT, into level 001.
    static void LaunchWith(Action content, params string[] options)
    {
        Scenes.Content = content;
        Program.Launch(null, options);
        Launch.Until("Alive");
    }

    [Fact]
    public void TiltSteersTheDotAndTheWallHoldsIt()
    {
        // Tilting 0.4 along x pushes the dot right, into the wall.
        LaunchWith(Scenes.DefaultContent, "--control", "Tilt");     // start (-13,-6); a wall spans x -8.5..-7.5, y -7..-1
        Launch.Run("accel 0.4 0 0", "frames 120");
        // Wall face at -8.5 minus radius 0.5 gives -9; y stays at the start's -6. Both are
        // compared to one decimal place.
        Assert.Equal(-9f, Player.instance.transform.position.x, 1);  // its radius 0.5 against the wall's face
        Assert.Equal(-6f, Player.instance.transform.position.y, 1);
    }

    [Fact]
    public void VRGazeSteersTheDotWinsAndTheTriggerStartsALevelFromTheMap()
    {
        LaunchWith(() =>
        {
            OpenLevel();
            // Linking gives the map a second level that the trigger can start after level 1 is
            // won.
            Scenes.Link(Scenes.LevelByNumber(1), Scenes.AddLevel(2, "Next", new Vector2(-10, 0), new Vector2(60, 20)));
        }, "--control", "VR");
        // Holding the gaze on the start for 90 frames lets the dot appear; ten frames of gaze at
        // (-4,-3) then bring it there.
        Launch.Run("gaze -10 0", "frames 90", "gaze -4 -3", "frames 10");     // the dot is born at the start, then follows
        Assert.Equal(-4f, Player.instance.transform.position.x, 1);
        Assert.Equal(-3f, Player.instance.transform.position.y, 1);
        Launch.Run("gaze 10 0");                                       // the open gate
        // Following the gaze to the open gate wins level 1, which then shows as finished on the
        // map.
        Launch.Until("map", 1200);
        Assert.Equal(IconState.Finished, Scenes.LevelByNumber(1).Icon.iconState);
        // Gazing at level 2's icon and pressing the trigger starts that level in game.
        Launch.Run("gazeicon 2", "trigger");
        Launch.Until("ingame");
        Assert.Equal(2, MainScript.instance.CurrentLevelId);
    }
}
