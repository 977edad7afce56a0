// The in-game menu bar (GUIContainer with IconHandler + MenuIcon pairs, built in Scenes.BuildMenu), the settings it
// saves in levels.xml, and the sound, haptics and leaderboard services behind it (issue 9).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using DarkTonic.MasterAudio;
using UnityEngine;
using Xunit;

/// <summary>
/// Launches the game on a small four-level layout and checks the in-game menu bar and its settings
/// row: when and where the bar shows, what each icon does on a tap, what it writes to levels.xml
/// and restores on a relaunch, and the sound, haptic and leaderboard calls behind them. FirstPlay
/// clears the recorded sounds, haptic effects and social calls before launching; InSecondLevel
/// builds on it by winning level 1, going to the map and starting level 2, where the game waits
/// paused with the bar open. Tap finds an icon by name and touches its screen point, and Saved
/// reads one element of the save file, so tests check effects both in the scene and on disk.
/// </summary>
public class MenuTests
{
    // Level 001 is won with one collectable; winning it unlocks 002 (played next), 882 (home icon) and 883 (gear icon).
    static void Content()
    {
        // Level 1's collectable at (-10,-6) and gate at (-4,-6) are the points Win(-10, -4, -6)
        // steers to.
        var first = Scenes.AddLevel(1, "Quick", new Vector2(-13, -6), Vector2.zero);
        Scenes.AddCollectable(first, new Vector2(-10, -6));
        Scenes.AddGate(first, new Vector2(-4, -6), 1);
        // Level 2's enemy sits at (12,-6), the point HapticEffectsFollowTheVibrationStrength
        // steers to for a death.
        var second = Scenes.AddLevel(2, "Second", new Vector2(-12, 0), new Vector2(60, 20));
        Scenes.AddCollectable(second, new Vector2(-9, 0));
        Scenes.AddEnemy(second, new Vector2(12, -6), 1.2f);
        Scenes.AddGate(second, new Vector2(-3, 0), 1);
        Scenes.Link(first, second);
        // Both are linked from level 1, so the first win unlocks them and with them the Home and
        // Gear icons.
        Scenes.Link(first, Scenes.AddLevel(882, "Home", new Vector2(-12, 0), new Vector2(-60, 20)));
        Scenes.Link(first, Scenes.AddLevel(883, "Gear", new Vector2(-12, 0), new Vector2(0, 60)));
    }

    // Fresh stand-in records, then the game launched on Content (plus EXTRA) in its first play of level 001.
    static string FirstPlay(Action extra = null, string data = null)
    {
        // These recorders are static or singletons and keep their contents across tests, so each
        // launch starts from empty lists, zero counters and new TouchSense and Diffusion
        // instances.
        MasterAudio.PlayedSounds.Clear();
        MasterAudio.GroupBuses.Clear();
        TouchSense.instance = new TouchSense();
        Diffusion.instance = new Diffusion();
        Social.ReportedScores.Clear();
        Social.AchievementProgress.Clear();
        Social.AchievementsUIShown = Social.LeaderboardUIShown = 0;
        // extra runs after Content, so it can change the levels Content made, for example through
        // LevelByNumber(1).
        return Launch.Game(() => { Content(); if (extra != null) extra(); }, data);
    }

    // Level 001 won, then 002 started from the map and left paused: the menu bar is open.
    static string InSecondLevel(Action extra = null, string data = null)
    {
        // A data folder may be passed, so a launch can reuse an existing save.
        data = FirstPlay(extra, data);
        Win(-10, -4, -6);
        Launch.Until("map", 1800);
        Launch.Run("touchicon 2", "frames 10", "release");
        Launch.Until("Alive");
        // 60 frames with no input give the bar time to open.
        Launch.Run("frames 60");
        return data;
    }

    // Picks up the collectable at (X1, Y) and runs through the gate at (X2, Y).
    static void Win(float x1, float x2, float y)
    {
        // For Win(-10, -4, -6) the commands are "move -10 -6 20" and then "move -4 -6 30",
        // matching level 1's collectable and gate.
        Launch.Run("touchdot", "frames 75", "move " + x1 + " " + y + " 20", "frames 60", "move " + x2 + " " + y + " 30", "frames 10", "release");
    }

    static void Tap(string icon)
    {
        // GameObject.Find only finds active objects, so the icon must be active; its world
        // position is turned into a screen point for the touch.
        Finger.Touch(Scenes.ScreenPoint(GameObject.Find(icon).transform.position));
        Finger.Frames(2);
        Finger.Release();
        Finger.Frames(2);
    }

    static void OpenSettings()
    {
        Tap("Gear");
        // 40 frames let the settings row open fully before the next tap.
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
        // Read from disk, so it shows what the game actually wrote rather than its state in
        // memory.
        return XDocument.Load(SaveAndLoad.levelPath).Root.Element(element).Value;
    }

    [Fact]
    public void MenuBarOpensWhenPausedDodgesThePlayerAndRunsATappedIcon()
    {
        FirstPlay();
        // On the first play of level 1 a touch and release of the dot brings no menu.
        Launch.Run("touchdot", "frames 75", "release", "frames 60");
        Assert.False(Scenes.Gui.IsVisible);                    // first play of the first level: no menu
        Assert.Equal(0f, Alpha("Restart"));

        Win(-10, -4, -6);
        Launch.Until("map", 1800);
        Launch.Run("touchicon 2", "frames 10", "release");
        Launch.Until("Alive");
        Launch.Run("frames 60");
        Assert.Equal(1f, Scenes.Gui.GUIVisibility);            // paused: the bar is open
        // Open at the top, at y 8.5.
        Assert.Equal(new Vector3(0, 8.5f, 0), Scenes.Gui.transform.localPosition);
        float gear = Alpha("Gear");
        Assert.InRange(gear, 0.2f, 0.9f);                       // fading in
        // The Restart icon stays hidden while no game time has passed.
        Assert.Equal(0f, Alpha("Restart"));                     // its Condition: no game time yet

        // Steering towards (0,9), close to where the bar was shown at the top.
        Launch.Run("touchdot", "frames 60", "move 0 9 40", "frames 20");
        Assert.Equal(0f, Scenes.Gui.GUIVisibility);            // steering: the bar is closed
        Assert.True(Alpha("Gear") < gear);

        Launch.Run("release", "frames 60");                            // the player under the bar: it opens at the bottom
        // With the player near the top, the bar opens at y -8.5, the opposite side; placedAtTop is
        // true in this case.
        Assert.True(Scenes.Gui.placedAtTop);
        Assert.Equal(-8.5f, Scenes.Gui.transform.localPosition.y, 3);
        Assert.True(Alpha("Restart") > 0);

        MasterAudio.PlayedSounds.Clear();
        TouchSense.instance.PlayedEffects.Clear();
        Tap("Gear");
        Assert.Equal(new[] { SoundEvents.uiTouchStart, SoundEvents.uiTouchEnd, SoundEvents.uiGearRotateUp },     // the dot's release ping aside
            MasterAudio.PlayedSounds.Where(s => s != SoundEvents.startAreaPing).Take(3));
        // The tap on Gear plays exactly one haptic effect.
        Assert.Equal(new[] { 11 }, TouchSense.instance.PlayedEffects);
    }

    [Fact]
    public void SoundIconTogglesSoundSavesItAndTheNextLaunchRestoresIt()
    {
        InSecondLevel();
        OpenSettings();
        var on = SpriteOf("Sound");
        Tap("Sound");
        // Muting sets the listener volume to 0 and clears AudioManager.playSound; the save holds
        // lowercase "false".
        Assert.Equal(0f, AudioListener.volume);
        Assert.False(AudioManager.instance.playSound);
        Assert.NotEqual(on, SpriteOf("Sound"));
        Assert.Equal("false", Saved("soundActivated"));
        MasterAudio.PlayedSounds.Clear();
        Tap("Gear");
        // A tap that normally plays sounds plays none while muted.
        Assert.Empty(MasterAudio.PlayedSounds);                 // muted

        // The relaunch reads levels.xml again, so the muted state and its sprite come back.
        Launch.Run("relaunch");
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
        // The strength cycles Low, High, Off and back to Low, one step per tap, each written to
        // the save file at once.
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
        var ptc = Player.instance.TouchController;
        // Switched on in the touch controller and saved as lowercase "true".
        Assert.True(ptc.allowOffsetTouch);
        Assert.Equal("true", Saved("offsetActivated"));
        Assert.Equal("Offset On", SpriteOf("Offset").name);
        Tap("Gear");

        Launch.Run("touchworld 0 -6", "frames 90", "move 3 -4 20", "release", "frames 30");   // far from the dot: steering with an offset
        Assert.True(ptc.CurrentlyUsingOffset);
        // With offset steering the game keeps running at full speed after the release, and the
        // pause icon shows.
        Assert.Equal(1f, MainScript.instance.GameSpeedNormalized);                // released, it keeps running
        Assert.True(Alpha("pause") > 0);
        Tap("pause");
        Launch.Run("frames 200");
        // After the pause tap and 200 frames, offset steering has ended and the game speed is 0.
        Assert.False(ptc.CurrentlyUsingOffset);
        Assert.Equal(0f, MainScript.instance.GameSpeedNormalized);
    }

    // The bar hangs under the camera (on screen on the map), and its collider covers the settings row below it.
    [Fact]
    public void OnTheMapTheBarIsOnScreenAndATapOnTheSettingsRowStartsNoOffsetSteering()
    {
        FirstPlay();
        Win(-10, -4, -6);
        Launch.Until("map", 1800);
        // Four touches from y 700 down to 20 drag the map; the bar's icons must still be on screen
        // afterwards.
        Launch.Run("frames 1", "touch 640 700", "frames 1", "touch 640 450", "frames 1", "touch 640 200", "frames 1", "touch 640 20", "frames 1", "release", "frames 60");   // dragged up the map
        foreach (var icon in new[] { "Home", "Gear", "Purse" })
        {
            // Viewport coordinates strictly between 0 and 1 in both axes mean the icon is on
            // screen.
            var p = Scenes.Camera.WorldToViewportPoint(GameObject.Find(icon).transform.position);
            Assert.True(p.x > 0 && p.x < 1 && p.y > 0 && p.y < 1, icon + " at " + p);
        }
        Launch.Run("touchicon 2", "frames 10", "release");
        Launch.Until("Alive");
        Launch.Run("frames 60");
        OpenSettings();
        Tap("Offset");
        Tap("Sound");
        Assert.Equal(0f, AudioListener.volume);
        // The taps on the settings row reach the icons, as the muted sound shows, and start no
        // offset steering.
        Assert.False(Player.instance.TouchController.CurrentlyUsingOffset);
    }

    [Fact]
    public void RestartIconMovesThePlayerBackAndRestartsTheLevel()
    {
        InSecondLevel();
        // Picks up level 2's collectable at (-9,0) and moves on before releasing.
        Launch.Run("touchdot", "frames 75", "move -9 0 20", "move -9 5 20", "release", "frames 60");
        Assert.Single(Player.instance.collectedCollectables);
        Assert.True(Alpha("Restart") > 0);
        MasterAudio.PlayedSounds.Clear();
        // R is the key bound to the Restart icon.
        Launch.Run("key R", "frames 1", "keyup R", "frames 120");         // the icon's key
        Assert.Contains(SoundEvents.restartButton, MasterAudio.PlayedSounds);
        // Back at level 2's start (-12,0), with no collectables held and the collectable back in
        // the level.
        Assert.Equal(new Vector3(-12, 0, 0), Player.instance.transform.position);
        Assert.Empty(Player.instance.collectedCollectables);
        Assert.NotNull(Scenes.InCurrentLevel("Collectable1"));
        Assert.Equal(GameState.Alive, MainScript.instance.GameState);
    }

    [Fact]
    public void HomeAndGearIconsWorkOnceTheirLevelsAreUnlocked()
    {
        FirstPlay();
        // Taken from the first launch, before InSecondLevel launches again.
        var oldHome = GameObject.Find("Home").GetComponent<HomeIcon>();
        Assert.False(oldHome.Unlocked);
        Assert.False(GameObject.Find("Gear").GetComponent<GearIcon>().Condition());
        InSecondLevel();
        Assert.False(oldHome.Unlocked);                        // the first launch's icon, destroyed, no longer hears of unlocks
        // Taken before opening, so the same sub-menu object is checked open and then closed.
        var settings = Scenes.Gui.subMenu;
        OpenSettings();
        Assert.Equal(1f, settings.GUIVisibility);
        MasterAudio.PlayedSounds.Clear();
        Tap("Gear");
        Finger.Frames(40);
        // A second tap on Gear and 40 frames close the row and play the rotate-down sound.
        Assert.Equal(0f, settings.GUIVisibility);
        Assert.Contains(SoundEvents.uiGearRotateDown, MasterAudio.PlayedSounds);

        Tap("Home");
        Launch.Until("map");
        // Home returns to the map, and level 2 stays the current level.
        Assert.Equal(2, MainScript.instance.CurrentLevelId);
    }

    [Fact]
    public void LeaderboardIconsShowTheLeaderboardAndTheAchievements()
    {
        FirstPlay();
        Win(-10, -4, -6);
        Launch.Until("map", 1800);
        Tap("Purse");                                            // the total score, shown after the win points
        // Tapping Purse on the map shows the leaderboard once; the counter is not reset later, so
        // the second view makes it 2.
        Assert.Equal(1, Social.LeaderboardUIShown);
        Launch.Run("touchicon 2", "frames 10", "release");
        Launch.Until("Alive");
        Launch.Run("frames 60");
        OpenSettings();
        Tap("Leaderboards");
        Assert.Equal(2, Social.LeaderboardUIShown);
        Tap("Game Center");
        Assert.Equal(1, Social.AchievementsUIShown);
    }

    // GamepadIcon, ShareButton and ReplayKitButton are switched off in their Condition(); a scene holds them all the same.
    [Fact]
    public void SwitchedOffIconsStillFlipShareAndRecordThroughTheStandIns()
    {
        InSecondLevel();
        // Added under the bar after the launch; a tap cannot reach it, so the test calls
        // ButtonClicked directly.
        var gamepad = Scenes.Icon<GamepadIcon>("Gamepad", Scenes.Gui.transform, new Vector3(4, 0, 0), GUIType.Both, Scenes.Gui);
        var preview = new GameObject("Screenshot Preview");
        var shot = Scenes.Add<ScreenshotPreview>(preview);
        shot.quadRenderer = preview.AddComponent<MeshRenderer>();
        shot.quadRenderer.sharedMaterial = new Material(Shader.Find("Sprites/Default"));
        shot.border = new GameObject("Border").AddComponent<SpriteRenderer>();
        var share = Scenes.Icon<ShareButton>("Share", Scenes.Gui.transform, new Vector3(5, 0, 0), GUIType.Both, Scenes.Gui);
        share.screenshotPreview = preview;
        var replay = Scenes.Icon<ReplayKitButton>("ReplayKit", Scenes.Gui.transform, new Vector3(6, 0, 0), GUIType.Both, Scenes.Gui);
        replay.recordIcon = new GameObject("Record");
        replay.loadingCircle = new GameObject("Loading");
        Finger.Frames(2);
        Assert.False(gamepad.GetComponent<IconHandler>().IconClickable());

        gamepad.ButtonClicked();
        // Flipping saves lowercase "true" and mirrors the icon through a negative x scale.
        Assert.Equal("true", Saved("flipJoysticks"));
        Assert.True(gamepad.transform.localScale.x < 0);

        share.ButtonClicked();
        // The screenshot is written to the persistent data folder, and that path is passed on for
        // sharing.
        string path = Application.persistentDataPath + "/user-screenshot.png";
        Assert.True(System.IO.File.Exists(path));
        Assert.Equal(path, Diffusion.instance.LastImagePath);
        // Passes if the message contains at least one of these strings.
        Assert.Contains(new[] { "shapegame.example", "Ellipsis - Touch. Explore. Survive.", "#EllipsisGame", "#PlayEllipsis" }, u => Diffusion.instance.LastMessage.Contains(u));
        Assert.Same(ScreenshotCamera.instance.screenShot, ScreenshotCamera.instance.GetComponent<Camera>().targetTexture);   // for the next level preview

        replay.ButtonClicked();
        Finger.Frames(2);
        // Each click toggles recording, and the record icon follows it.
        Assert.True(ISN_ReplayKit.Instance.IsRecording);
        Assert.True(replay.recordIcon.activeSelf);
        replay.ButtonClicked();
        Finger.Frames(2);
        Assert.False(ISN_ReplayKit.Instance.IsRecording);
        Assert.False(replay.recordIcon.activeSelf);

        // Gone with its scene, the button no longer answers; a new one alone does.
        UnityEngine.Object.Destroy(replay.gameObject);
        UnityEngine.Object.Destroy(replay.recordIcon);
        Finger.Frames(1);
        replay = Scenes.Icon<ReplayKitButton>("ReplayKit", Scenes.Gui.transform, new Vector3(6, 0, 0), GUIType.Both, Scenes.Gui);
        replay.recordIcon = new GameObject("Record");
        replay.loadingCircle = new GameObject("Loading");
        Finger.Frames(2);
        // Exactly one matching log line: the destroyed button logs nothing for this click.
        Assert.Single(LoaderTests.Logged(() => { replay.ButtonClicked(); Finger.Frames(2); }), "Record was sucessfully started");
        // A second click stops the recording, as in the first pair of clicks.
        replay.ButtonClicked();
        Finger.Frames(2);
    }

    [Fact]
    public void GameCenterSignsInSubmitsTheStarsAndReportsAchievements()
    {
        InSecondLevel(() =>
        {
            // Both the default and the Android achievement id are set, so finishing level 1
            // reports FINISHED_FARM at 100.
            Scenes.LevelByNumber(1).Icon.achievementOnFinish = Scenes.LevelByNumber(1).Icon.achievementOnFinishAndroid = GameCenter.ACHIEVEMENT_FINISHED_FARM;
            // A level with the final level id is added for the all-levels achievement checked
            // after the relaunch.
            Scenes.AddLevel(GameCenter.FINAL_LEVEL_ID, "Final", new Vector2(-12, 0), new Vector2(60, 60));
        });
        Assert.Equal(100.0, Social.AchievementProgress[GameCenter.ACHIEVEMENT_FINISHED_FARM]);
        // Adds up every winPoints value, leaving out negative ones; values 3, -1 and 0 would give
        // 3.
        int stars = XDocument.Load(SaveAndLoad.levelPath).Descendants("winPoints").Select(e => (int)e).Where(v => v >= 0).Sum();
        // The most recent score report is the star leaderboard with that sum.
        Assert.Equal(new KeyValuePair<string, long>(GameCenter.LEADERBOARD_NUMBER_OF_STARS, stars), Social.ReportedScores.Last());

        // a returning player: five stars in level 001 and 100 deaths there
        var doc = XDocument.Load(SaveAndLoad.levelPath);
        // The SaveEntry whose level attribute is "1"; its winPoints and numberOfDeaths are changed
        // and saved before the relaunch reads them.
        var entry = doc.Descendants("SaveEntry").Single(e => (string)e.Attribute("level") == "1");
        entry.Element("winPoints").Value = "5";
        entry.Element("numberOfDeaths").Value = "100";
        doc.Save(SaveAndLoad.levelPath);
        Social.ReportedScores.Clear();
        Launch.Run("relaunch");
        Launch.Until("map", 900);
        // The relaunch reports a single score, the edited five stars, and loads 100 deaths in
        // total.
        Assert.Equal(5, Social.ReportedScores.Single().Value);
        Assert.Equal(100, DeathCounter.TotalNumberOfDeaths);
        foreach (var id in new[] { GameCenter.ACHIEVEMENT_FIRST_FIVE_STARS, GameCenter.ACHIEVEMENT_DIED_HUNDRED_TIMES, GameCenter.ACHIEVEMENT_FINISHED_ALL_LEVELS })
            Assert.Equal(100.0, Social.AchievementProgress[id]);
        Assert.False(Social.AchievementProgress.ContainsKey(GameCenter.ACHIEVEMENT_DIED_THOUSAND_TIMES));
        Assert.False(Social.AchievementProgress.ContainsKey(GameCenter.ACHIEVEMENT_FINISHED_FIVE_LEVELS_WITH_FIVE_STARS));
    }

    [Fact]
    public void AFreshLaunchLoadsPlayGamesAchievementsAndTestsThemAtSignIn()
    {
        string data = FirstPlay(() => Scenes.AddLevel(GameCenter.FINAL_LEVEL_ID, "Final", new Vector2(-12, 0), new Vector2(60, 60)));
        Assert.Contains("Got 19 achievements", System.IO.File.ReadAllLines(System.IO.Path.Combine(data, "log.txt")));
        // The all-levels achievement is already at 100 on the first launch.
        Assert.Equal(100.0, Social.AchievementProgress[GameCenter.ACHIEVEMENT_FINISHED_ALL_LEVELS]);
    }

    [Fact]
    public void AudioManagerPlaysThroughMasterAudioScalesBusesAndFadesTheMusic()
    {
        var bus = new GroupBus { busName = "Game", volume = 0.8f };
        MasterAudio.FiredCustomEvents.Clear();
        // Static, so it is set back to 1 before this test measures the fade.
        MasterAudio.PlaylistMasterVolume = 1;
        FirstPlay(() =>
        {
            MasterAudio.GroupBuses.Add(bus);
            // The bus named here is scaled with game speed: 0.8 while playing, 0 on the map.
            GameObject.Find("Audio").GetComponent<AudioManager>().busesAffectedByGameSpeed = new[] { "Game" };
        });
        // Linear from 1 at the start of the zoom to 0.25 at its end, the playlist volume expected
        // on the map.
        Scenes.Selection.zoomMusicFadeCurve = AnimationCurve.Linear(0, 1, 1, 0.25f);
        Assert.Contains(SoundEvents.collectableAppear, MasterAudio.PlayedSounds);
        Launch.Run("touchdot", "frames 75");
        Assert.Equal(1f, MainScript.instance.GameTransparency);
        Assert.Equal(0.8f, bus.volume);

        Launch.Run("move -10 -6 20", "frames 60", "move -4 -6 30", "frames 10", "release");
        Assert.Contains(SoundEvents.levelFinishedEvent, MasterAudio.FiredCustomEvents);
        Launch.Until("map", 1800);
        Assert.Equal(0f, MainScript.instance.GameTransparency);
        Assert.Equal(0f, bus.volume);
        Assert.Equal(0.25f, MasterAudio.PlaylistMasterVolume, 3);
    }

    [Fact]
    public void SoundBehavioursFollowProximitySpeedAndWorld()
    {
        FirstPlay(() =>
        {
            // The group must exist before the enemy's proximity sound refers to it by name.
            MasterAudio.CreateGroup("sfx_enemy_rotate_00", AudioClip.Create("rotate", 44100, 1, 44100, false));
            var enemy = Scenes.AddEnemy(Scenes.LevelByNumber(1), new Vector2(-10, 3), 1);
            Scenes.Add<SimpleProximityBasedSound>(enemy).audioGroup = "sfx_enemy_rotate_00";
            // Level 2 lies in Wastelands, where the test expects wind and no low-pass filter.
            Scenes.LevelByNumber(2).Icon.world = Worlds.Wastelands;
        });
        var listener = GameObject.Find("AudioListener");        // the scene's, under the camera
        var lowPass = listener.GetComponent<AudioLowPassFilter>();
        var filter = listener.GetComponent<FilterDependingOnPlayerSpeed>();
        var layer = new GameObject("Music Layer").AddComponent<AudioSource>();
        var ambient = Scenes.Add<AmbientSounds>(new GameObject("Ambient Sounds"));
        ambient.wind = ambient.gameObject.AddComponent<AudioSource>();
        ambient.wind.clip = AudioClip.Create("wind", 44100, 1, 44100, false);
        ambient.wind.loop = layer.loop = true;
        layer.clip = AudioClip.Create("layer", 44100, 1, 44100, false);
        layer.volume = 0.6f;
        Scenes.Add<MultiplyVolumeWithGameSpeed>(layer.gameObject);
        Scenes.Add<JukeBox>(listener);
        Launch.Run("frames 2");
        var enemySound = Scenes.InCurrentLevel("Enemy 1").GetComponent<AudioSource>();
        Assert.False(layer.enabled);                              // paused
        Assert.True(lowPass.enabled);                             // Time Labyrinth

        Launch.Run("touchdot", "frames 75");
        // Standing still, the cutoff sits at the filter's minimum, to one decimal.
        Assert.Equal(filter.minValue, lowPass.cutoffFrequency, 1);   // still
        Assert.Equal(0.6f, layer.volume, 3);
        Assert.True(layer.isPlaying);
        float far = enemySound.volume;
        Assert.True(far > 0);
        Launch.Run("move -12 -2 30");
        Assert.True(lowPass.cutoffFrequency > filter.minValue);  // moving
        Launch.Run("frames 30");
        // From the start at (-13,-6) the enemy at (-10,3) is about 9.5 units away; from (-12,-2)
        // about 5.4, so its sound is louder.
        Assert.True(enemySound.volume > far);                    // closer

        Launch.Run("move -10 -6 20", "frames 60", "move -4 -6 30", "frames 10", "release");
        Launch.Until("map", 1800);
        Launch.Run("touchicon 2", "frames 10", "release");
        Launch.Until("Alive");
        Assert.True(ambient.wind.isPlaying);                     // Wastelands: wind, no filter
        Assert.False(lowPass.enabled);
        Launch.Run("touchdot", "frames 75");
        // Once play starts, the wind plays at windVolume.
        Assert.Equal(ambient.windVolume, ambient.wind.volume, 3);

        MasterAudio.PlayedSounds.Clear();
        // V fires the patrol enemy's direction-change sound.
        Launch.Run("key V", "frames 1", "keyup V");
        Assert.Contains(SoundEvents.patrolEnemyChangeDirection, MasterAudio.PlayedSounds);
    }

    [Fact]
    public void HapticEffectsFollowTheVibrationStrength()
    {
        InSecondLevel();
        // Low: the collectable, the gate reached, the tap on the map icon
        Assert.Equal(new[] { 101, 41, 11 }, TouchSense.instance.PlayedEffects);
        OpenSettings();
        Tap("Vibration");                                        // now High
        Tap("Gear");
        // Switching to High and tapping Gear adds three more entries.
        Assert.Equal(new[] { 101, 41, 11, 11, 11, 10 }, TouchSense.instance.PlayedEffects);
        Finger.Frames(40);
        OpenSettings();
        Tap("Vibration");                                        // now Off
        Tap("Gear");
        // Steering onto level 2's enemy at (12,-6) kills the player.
        Launch.Run("touchdot", "frames 75", "move 12 -6 40", "frames 10", "release", "frames 60");   // killed by the enemy
        Assert.Equal(GameState.Dying, MainScript.instance.GameState);
        Assert.Equal(new[] { 101, 41, 11, 11, 11, 10, 10, 10 }, TouchSense.instance.PlayedEffects);
    }

    [Fact]
    public void DuringAWinTheRestartIconShowsAndATapUnlocksTheNextLevel()
    {
        FirstPlay();
        Win(-10, -4, -6);
        // 240 frames after the win the game is still in its Winning state, with the Restart icon
        // visible.
        Launch.Run("frames 240");
        Assert.Equal(GameState.Winning, MainScript.instance.GameState);
        Assert.True(Alpha("Restart") > 0.9f);
        Tap("Restart");
        Launch.Until("Alive");
        Assert.Equal(1, MainScript.instance.CurrentLevelId);
        // The tap restarts level 1, and the win still unlocks level 2.
        Assert.Equal(IconState.Unlocked, LevelSelectionCreator.Instance.levelIcons[2].iconState);
    }
}
