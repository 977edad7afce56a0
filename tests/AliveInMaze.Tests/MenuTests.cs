// The in-game menu bar (GUIContainer with IconHandler + MenuIcon pairs, built in Scenes.BuildMenu), the settings it
// saves in levels.xml, and the sound, haptics and leaderboard services behind it (issue 9).
using System;
using System.Linq;
using System.Xml.Linq;
using DarkTonic.MasterAudio;
using UnityEngine;
using Xunit;

public class MenuTests
{
    // Level 001 is won with one collectable; winning it unlocks 002 (played next), 882 (home icon) and 883 (gear icon).
    static void Content()
    {
        var first = Scenes.AddLevel(1, "Quick", new Vector2(-13, -6), Vector2.zero);
        Scenes.AddCollectable(first, new Vector2(-10, -6));
        Scenes.AddGate(first, new Vector2(-4, -6), 1);
        var second = Scenes.AddLevel(2, "Second", new Vector2(-12, 0), new Vector2(60, 20));
        Scenes.AddCollectable(second, new Vector2(-9, 0));
        Scenes.AddEnemy(second, new Vector2(12, -6), 1.2f);
        Scenes.AddGate(second, new Vector2(-3, 0), 1);
        Scenes.Link(first, second);
        Scenes.Link(first, Scenes.AddLevel(882, "Home", new Vector2(-12, 0), new Vector2(-60, 20)));
        Scenes.Link(first, Scenes.AddLevel(883, "Gear", new Vector2(-12, 0), new Vector2(0, 60)));
    }

    // Fresh stand-in records, then the game launched on Content (plus EXTRA) in its first play of level 001.
    static string FirstPlay(Action extra = null, string data = null)
    {
        MasterAudio.PlayedSounds.Clear();
        MasterAudio.GroupBuses.Clear();
        TouchSense.instance = new TouchSense();
        Diffusion.instance = new Diffusion();
        Social.ReportedScores.Clear();
        Social.AchievementProgress.Clear();
        Social.AchievementsUIShown = Social.LeaderboardUIShown = 0;
        return Launch.Game(() => { Content(); if (extra != null) extra(); }, data);
    }

    // Level 001 won, then 002 started from the map and left paused: the menu bar is open.
    static string InSecondLevel(Action extra = null, string data = null)
    {
        data = FirstPlay(extra, data);
        Win(-10, -4, -6);
        Launch.Until("map", 1800);
        Run("touchicon 2", "frames 10", "release");
        Launch.Until("Alive");
        Run("frames 60");
        return data;
    }

    // Picks up the collectable at (X1, Y) and runs through the gate at (X2, Y).
    static void Win(float x1, float x2, float y)
    {
        Run("touchdot", "frames 75", "move " + x1 + " " + y + " 20", "frames 60", "move " + x2 + " " + y + " 30", "frames 10", "release");
    }

    static void Run(params string[] commands)
    {
        foreach (var c in commands)
            Assert.True(Program.Run(c.Split(' ')), c);
    }

    static void Tap(string icon)
    {
        Finger.Touch(Scenes.ScreenPoint(GameObject.Find(icon).transform.position));
        Finger.Frames(2);
        Finger.Release();
        Finger.Frames(2);
    }

    static void OpenSettings()
    {
        Tap("Gear");
        Finger.Frames(40);
    }

    static float Alpha(string icon)
    {
        return GameObject.Find(icon).GetComponent<SpriteRenderer>().color.a;
    }

    static Sprite SpriteOf(string icon)
    {
        return GameObject.Find(icon).GetComponent<SpriteRenderer>().sprite;
    }

    static string Saved(string element)
    {
        return XDocument.Load(SaveAndLoad.levelPath).Root.Element(element).Value;
    }

    [Fact]
    public void MenuBarOpensWhenPausedDodgesThePlayerAndRunsATappedIcon()
    {
        FirstPlay();
        Run("touchdot", "frames 75", "release", "frames 60");
        Assert.False(Scenes.Gui.IsVisible);                    // first play of the first level: no menu
        Assert.Equal(0f, Alpha("Restart"));

        Win(-10, -4, -6);
        Launch.Until("map", 1800);
        Run("touchicon 2", "frames 10", "release");
        Launch.Until("Alive");
        Run("frames 60");
        Assert.Equal(1f, Scenes.Gui.GUIVisibility);            // paused: the bar is open
        Assert.Equal(new Vector3(0, 8.5f, 0), Scenes.Gui.transform.localPosition);
        float gear = Alpha("Gear");
        Assert.InRange(gear, 0.2f, 0.9f);                       // fading in
        Assert.Equal(0f, Alpha("Restart"));                     // its Condition: no game time yet

        Run("touchdot", "frames 60", "move 0 9 40", "frames 20");
        Assert.Equal(0f, Scenes.Gui.GUIVisibility);            // steering: the bar is closed
        Assert.True(Alpha("Gear") < gear);

        Run("release", "frames 60");                            // the player under the bar: it opens at the bottom
        Assert.True(Scenes.Gui.placedAtTop);
        Assert.Equal(-8.5f, Scenes.Gui.transform.localPosition.y, 3);
        Assert.True(Alpha("Restart") > 0);

        MasterAudio.PlayedSounds.Clear();
        TouchSense.instance.PlayedEffects.Clear();
        Tap("Gear");
        Assert.Equal(new[] { SoundEvents.uiTouchStart, SoundEvents.uiTouchEnd, SoundEvents.uiGearRotateUp }, MasterAudio.PlayedSounds.Take(3));
        Assert.Equal(new[] { 11 }, TouchSense.instance.PlayedEffects);
    }

    [Fact]
    public void SoundIconTogglesSoundSavesItAndTheNextLaunchRestoresIt()
    {
        string data = InSecondLevel();
        OpenSettings();
        var on = SpriteOf("Sound");
        Tap("Sound");
        Assert.Equal(0f, AudioListener.volume);
        Assert.False(AudioManager.instance.playSound);
        Assert.NotEqual(on, SpriteOf("Sound"));
        Assert.Equal("false", Saved("soundActivated"));
        MasterAudio.PlayedSounds.Clear();
        Tap("Gear");
        Assert.Empty(MasterAudio.PlayedSounds);                 // muted

        Run("relaunch");
        Launch.Until("map", 900);
        Assert.False(AudioManager.instance.playSound);
        Assert.Equal(0f, AudioListener.volume);
        Assert.Equal("Sound Off", SpriteOf("Sound").name);
    }

    [Fact]
    public void VibrationIconCyclesTheStrengthAndSavesIt()
    {
        InSecondLevel();
        OpenSettings();
        Assert.Equal("Vibration Low", SpriteOf("Vibration").name);
        Tap("Vibration");
        Assert.Equal(VibrationStrength.High, HapticFeedback.vibrationStrength);
        Assert.Equal("High", Saved("vibrationStrength"));
        Assert.Equal("Vibration High", SpriteOf("Vibration").name);
        Tap("Vibration");
        Assert.Equal("Off", Saved("vibrationStrength"));
        Tap("Vibration");
        Assert.Equal("Low", Saved("vibrationStrength"));
        Assert.Equal("Vibration Low", SpriteOf("Vibration").name);
    }

    [Fact]
    public void OffsetIconSwitchesOffsetSteeringOnAndThePauseIconLeavesIt()
    {
        InSecondLevel();
        OpenSettings();
        Tap("Offset");
        var ptc = Player.instance.ptc;
        Assert.True(ptc.allowOffsetTouch);
        Assert.Equal("true", Saved("offsetActivated"));
        Assert.Equal("Offset On", SpriteOf("Offset").name);
        Tap("Gear");

        Run("touchworld 0 -6", "frames 90", "move 3 -4 20", "release", "frames 30");   // far from the dot: steering with an offset
        Assert.True(ptc.CurrentlyUsingOffset);
        Assert.Equal(1f, MainScript.instance.GameSpeedNormalized);                // released, it keeps running
        Assert.True(Alpha("pause") > 0);
        Tap("pause");
        Run("frames 200");
        Assert.False(ptc.CurrentlyUsingOffset);
        Assert.Equal(0f, MainScript.instance.GameSpeedNormalized);
    }
}
public class MenuExplore
{
    readonly Xunit.Abstractions.ITestOutputHelper o;
    public MenuExplore(Xunit.Abstractions.ITestOutputHelper o) { this.o = o; }
    [Fact]
    public void Explore()
    {
        var m = typeof(MenuTests).GetMethod("InSecondLevel", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
        m.Invoke(null, new object[] { null, null });
        foreach (var c in new[] { "touchdot", "frames 75", "move -9 0 20", "frames 60", "move -3 0 30", "frames 10", "release" })
            Program.Run(c.Split(' '));
        for (int i = 0; i < 40; i++)
        {
            var h = GameObject.Find("Restart").GetComponent<IconHandler>();
            o.WriteLine(i * 10 + " " + MainScript.instance.GameState + " ingame " + MainScript.instance.InGame + " gui " + Scenes.Gui.GUIVisibility + " restart " + h.IconClickable() + " icon2 " + Scenes.LevelByNumber(2).Icon.iconState + " transp " + MainScript.instance.GameTransparency + " show " + IconHandler.showIcons);
            Finger.Frames(10);
        }
    }
}
