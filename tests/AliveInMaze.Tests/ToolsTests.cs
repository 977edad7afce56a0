// Issue 10, items 5-8: tvOS navigation, recordings, debug and developer parts, and the remaining behaviours.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using EasyInput.Core;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Most tests launch level 001 and then add the objects under test in a UnityHost.Build callback.
/// The helpers at the end create bare GameObjects, sprites and an inactive prefab holder for that.
/// </summary>
public class ToolsTests
{
    // ---- 5. tvOS navigation ----

    [Fact]
    public void TvosPlayPauseRunsTimeAndTheStickThenARemoteSwipeSteer()
    {
        // The content has to be set before Program.Launch, which builds the scene from it;
        // "--tvos" launches the game in its tvOS mode.
        Scenes.Content = Scenes.DefaultContent;                     // level 001 starts at (-13,-6)
        Program.Launch(null, "--tvos");
        Launch.Until("Alive");
        Launch.Run("frames 30");
        // Without Play/Pause, 30 frames leave game speed at 0.
        Assert.Equal(0f, MainScript.instance.GameSpeedNormalized, 2);
        Launch.Run("press JoystickButton15", "frames 60");           // Play/Pause
        Assert.Equal(1f, MainScript.instance.GameSpeedNormalized, 2);
        Launch.Run("stick 0 1", "frames 30", "stick 0 0", "frames 5");   // 20 units/s at full tilt
        // Full tilt for 30 frames moves the dot from y -6 to 4, which is 10 units: 20 units/s over
        // 30 frames fits frames of 1/60 s. A precision of 0 rounds to whole units.
        Assert.Equal(4f, Player.instance.transform.position.y, 0);
        Launch.Run("swipe right 10", "frames 5");                   // the remote's finger in Input.touches: steering back to the remote
        // After the swipe, x moves from -13 to about -4 while y stays at 4. The stick, now back at
        // rest, no longer steers.
        Assert.Equal(-4f, Player.instance.transform.position.x, 1);
        Assert.Equal(4f, Player.instance.transform.position.y, 0);
    }

    [Fact]
    public void TvosMenuHighlightsPlayAndTheDpadAndSwipesSkipHiddenIcons()
    {
        Scenes.ImmediateTransition = true;                          // a win starts the next level: its bar may show
        try
        {
            // The dot starts at (0,-6), straight below the gate at the origin, and level 1 is
            // linked to level 2, so the stick moving the dot up ends level 1.
            Scenes.Content = () =>
            {
                var first = Scenes.AddLevel(1, "Gate Above", new Vector2(0, -6), Vector2.zero);
                Scenes.AddGate(first, Vector2.zero, 0);
                Scenes.Link(first, Scenes.AddLevel(2, "Next", new Vector2(-10, 0), new Vector2(60, 20)));
            };
            Program.Launch(null, "--tvos");
            Launch.Until("Alive");
            // Play/Pause runs time, then 30 frames of full upward tilt carry the dot 10 units up
            // from y -6, past the gate at y 0.
            Launch.Run("press JoystickButton15", "frames 60", "stick 0 1", "frames 30", "stick 0 0");
            Launch.Until("Alive");
            Assert.Equal(2, MainScript.instance.CurrentLevelId);
        }
        finally
        {
            Scenes.ImmediateTransition = false;
        }
        Launch.Run("frames 120", "press JoystickButton15", "frames 60", "press JoystickButton15", "frames 60");   // Play/Pause runs level 2, then pauses it: the bar shows
        var menu = TVOSMenu.instance;
        // This reads the highlighted icon's name at each call, so it follows changes to
        // menuPosition.
        Func<string> highlighted = () => menu.icons[menu.menuPosition].name;
        Assert.Equal(new[] { "Restart", "Home", "Gear", "Purse", "Play" }, menu.icons.Select(i => i.name));
        Assert.True(GUIContainer.mainGUIContainer.IsVisible);
        Assert.Equal("Play", highlighted());
        Launch.Run("press JoystickButton7");                        // D-pad left: past Purse, Gear and Home (hidden in a level)
        Assert.Equal("Restart", highlighted());
        // The glow child is active only on the highlighted icon and is switched off when the
        // highlight moves away.
        Assert.True(menu.icons[0].transform.Find("glow").gameObject.activeSelf);
        Launch.Run("swipe right");                                  // a swipe right on the remote: back past them
        Assert.Equal("Play", highlighted());
        Assert.False(menu.icons[0].transform.Find("glow").gameObject.activeSelf);
        Assert.Equal(Vector3.one, menu.icons[0].transform.localScale);     // back to its size
        Launch.Run("press JoystickButton7");                        // the D-pad waits 0.3 s after a touch on the remote
        Assert.Equal("Play", highlighted());
        // After 20 frames the remote's touch wait has passed, so the same D-pad press moves the
        // highlight.
        Launch.Run("frames 20", "press JoystickButton7");
        Assert.Equal("Restart", highlighted());
    }

    [Fact]
    public void TvosMapCursorOnFullZoomOutAndEscapeQuits()
    {
        // The game starts from saves in which level 001 was won, so it opens on the map, where the
        // full zoom-out cursor applies.
        Resumed();
        var cursor = FullZoomOutHighlight.instance.GetComponent<SpriteRenderer>();      // the scene's
        SpriteRenderer circle = null;
        UnityHost.Build(() =>
        {
            circle = Art("TVOS Highlight", Scenes.Map.transform);
            Scenes.Add<TVOSHighlight>(circle.gameObject);
        });
        Finger.Frames(2);
        Assert.False(cursor.gameObject.activeSelf);
        Assert.Null(circle.transform.parent);       // unparented; switched off (isEnabled), so invisible
        Assert.Equal(0, circle.color.a);

        // Holding T for 120 frames zooms the map out, and the 120 frames after release let the
        // zoom settle at its limit.
        UnityHost.SetKey(KeyCode.T, true);          // zoom out the map until it is fully zoomed out
        Finger.Frames(120);
        UnityHost.SetKey(KeyCode.T, false);
        Finger.Frames(120);
        Assert.True(Scenes.Selection.FullyZoomedOut);
        Assert.True(cursor.gameObject.activeSelf);
        // Kept inside the playable map area; the stick would move it, but not while the menu shows.
        var area = Scenes.Selection.PlayableArea;
        var p = (Vector2)cursor.transform.GetMenuPosition();
        // PlayableArea is read as (min x, min y, max x, max y) in the x, y, z and w components.
        Assert.True(p.x >= area.x && p.x <= area.z && p.y >= area.y && p.y <= area.w);
        var at = cursor.transform.position;
        Assert.True(GUIContainer.mainGUIContainer.IsVisible);
        // Full horizontal input for 5 frames while the menu shows must leave the cursor exactly
        // where it was.
        UnityHost.SetAxis("Horizontal", 1);
        Finger.Frames(5);
        UnityHost.SetAxis("Horizontal", 0);
        Assert.Equal(at, cursor.transform.position);

        // The recorded calls are cleared so that Contains sees only the calls caused by this
        // Escape press.
        AndroidJavaObject.Calls.Clear();
        Key(KeyCode.Escape);                        // at the top of the map Escape sends the app to the back
        Assert.Contains("com.unity3d.player.UnityPlayer.currentActivity.moveTaskToBack(True)", AndroidJavaObject.Calls);
    }

    [Fact]
    public void HandednessDotsAndPressAndHoldHint()
    {
        Launch.Game();
        SelectHandedness select = null;
        GameObject background = null;
        UnityHost.Build(() =>
        {
            select = Scenes.Add<SelectHandedness>(Child("Select Handedness", null));
            select.dotPrefab = Art("Dot", Prefabs().transform).gameObject;
            select.background = background = Child("Background", select.transform);
            background.SetActive(false);
        });
        // The projection is kept from before the choice so that the mirrored matrix can be
        // compared with it.
        var projection = Scenes.Camera.projectionMatrix;
        Finger.Frames(70);
        Assert.True(background.activeSelf);
        Assert.Equal(2, select.GetComponentsInChildren<SpriteRenderer>().Length);
        // On the 1280-wide screen, x = 320 lies in the left half, and choosing that side sets
        // left-handed play.
        Finger.Touch(new Vector2(1280 * 0.25f, 360));
        Finger.Frames(2);
        Finger.Release();
        // The selector destroys itself once a side is picked, so the Unity null check is false.
        Assert.False(select);
        Assert.Equal(Handedness.LeftHanded, MainScript.instance.handedness);
        // Left-handed play mirrors the camera horizontally by negating the x scale (m00) of its
        // projection.
        Assert.Equal(-projection.m00, Scenes.Camera.projectionMatrix.m00, 4);

        // After four short taps the press-and-hold hint is placed on the dot; the next one shows it over the paused game.
        Scenes.Player.pressAndHoldPrefab = Child("Press And Hold", Prefabs().transform);
        Scenes.Add<PressAndHold>(Art("Hint", Scenes.Player.pressAndHoldPrefab.transform).gameObject);
        Scenes.Player.activePressAndHoldInfo = true;
        // Five short taps, each held and released for 5 frames, are too brief to start the game.
        // They count toward the hint, and the fifth one shows it.
        for (int i = 0; i < 5; i++)
        {
            Program.Run("touchdot");
            Finger.Frames(5);
            Finger.Release();
            Finger.Frames(5);
        }
        Finger.Frames(60);
        var shown = Scenes.Player.GetComponentInChildren<PressAndHold>();
        Assert.True(shown.isVisible);
        Assert.True(shown.GetComponent<SpriteRenderer>().color.a > 0.5f);
        // The hint's scale equals the dot's action circle x size times sizeMultiplier, to 4
        // decimals.
        Assert.Equal(Scenes.Player.GetActionCircleSize().x * shown.sizeMultiplier, shown.transform.localScale.x, 4);
    }

    // ---- 6. Recordings ----

    [Fact]
    public void RecordsThePathWritesItAndPlaysItBack()
    {
        // The callback turns recording on before DefaultContent builds the level, so the recorder
        // is ready when the dot is first held.
        var data = Launch.Game(() => { Scenes.Player.record = true; Scenes.DefaultContent(); });
        var recorder = Scenes.Player.recordController;
        Program.Run("touchdot");
        Finger.Frames(75);
        Program.Run("move", "-10", "-5", "30");
        Finger.Frames(20);
        var stored = recorder.store.Positions;
        // The 95 frames after the touch must leave more than 40 stored samples.
        Assert.True(stored.Count > 40);
        var last = stored[stored.Count - 1];
        // Each stored sample keeps x and y as the position and z as the game time, so the last
        // sample's z is the current time.
        Assert.Equal(MainScript.instance.CurrentGameTime, last.z, 3);
        Assert.True(Vector2.Distance(last, Scenes.Player.transform.position) < 0.2f);
        Assert.True(stored[stored.Count - 1].z > stored[0].z);

        // SaveRecord writes record1.xml into the data directory. Loading it must give back level 1
        // and the same samples.
        Scenes.Player.SaveRecord();
        var path = Path.Combine(data, "record1.xml");
        Assert.True(File.Exists(path));
        var loaded = XMLSaveAndLoad<XMLRecord>.Load(path);
        Assert.Equal(1, loaded.level);
        Assert.Equal(stored.Count, loaded.Positions.Count);
        Assert.Equal(last, loaded.Positions[loaded.Positions.Count - 1]);

        // As a string, in a locale with a decimal comma, a record of another level keeps its level and positions.
        var other = new XMLRecord(2);
        other.AddPosition(new Vector2(1.5f, -2.25f), 3.75f);
        var culture = System.Globalization.CultureInfo.CurrentCulture;
        System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
        try
        {
            var parsed = XMLRecord.GetRecordFromString(other.GetString());
            Assert.Equal(2, parsed.level);
            Assert.Equal(other.Positions, parsed.Positions);
        }
        finally
        {
            // The culture is restored in finally so that a failed assertion does not leave later
            // tests parsing in German.
            System.Globalization.CultureInfo.CurrentCulture = culture;
        }

        // Replay: the dot follows the record on its own, and a ghost (SimplePlayback) runs along it.
        Finger.Release();
        UnityHost.FrameDuration = 1f / 50f;         // a device's frames never fall on the recorded times
        // ShowRecord restarts the level for replay, and the dot is then moved by the recording
        // rather than by the finger.
        Scenes.Player.ShowRecord();
        Launch.Until("Alive");
        var ghost = new GameObject("Ghost");
        Scenes.Add<PlayerRecordController>(ghost);
        // The ghost needs a PlayerRecordController next to its SimplePlayback, which plays the
        // loaded record.
        Scenes.Add<SimplePlayback>(ghost).rec = loaded;
        float end = loaded.Positions[loaded.Positions.Count - 1].z;
        // This runs frames until game time reaches 80% of the recorded end time, giving up after
        // 600 frames.
        for (int n = 0; n < 600 && MainScript.instance.CurrentGameTime < end * 0.8f; n++)
            Finger.Frames(1);
        float t = MainScript.instance.CurrentGameTime;
        Assert.True(t >= end * 0.8f, "the record does not run the game");
        var expected = Along(loaded, t);
        // The ghost must be within 0.3 of the interpolated path. The replayed dot gets 1.5 units
        // of slack.
        Assert.True(Vector2.Distance(expected, ghost.transform.position) < 0.3f);
        Assert.True(Vector2.Distance(expected, Scenes.Player.transform.position) < 1.5f);
        Finger.Frames(120);
        Assert.False(ghost);                        // the ghost is gone once its record has ended
    }

    /// <summary>
    /// Returns the recorded position at time t by linear interpolation between the two samples
    /// around it, using the z of each sample as its time.
    /// </summary>
    static Vector2 Along(XMLRecord r, float t)
    {
        var p = r.Positions;
        // FindIndex gives the first sample whose time is at least t, or -1 when none is.
        int i = p.FindIndex(v => v.z >= t);
        // Math.Max keeps a -1 from FindIndex from being used as an index.
        if (i <= 0) return p[Math.Max(i, 0)];
        // The fraction is t's share of the gap between the two samples. With samples at z 1.0
        // (0,0) and z 1.5 (2,0) and t = 1.25, the fraction is 0.5 and the result is (1,0). Lerp
        // takes Vector2, so z is dropped.
        return Vector2.Lerp(p[i - 1], p[i], (t - p[i - 1].z) / (p[i].z - p[i - 1].z));
    }

    // ---- 7. Debug and developer parts ----

    [Fact]
    public void DebugGesturesHotkeysAndUnlockAll()
    {
        // The game resumes on the map from the saves, and level 2 is then opened through its icon.
        var data = Resumed();
        PlayLevelTwo();
        var logs = new List<string>();
        Application.LogCallback log = (text, trace, type) => logs.Add(text);
        // Every log message is collected for the Contains checks. The handler is removed in
        // finally, so later tests do not keep writing into this list.
        Application.logMessageReceived += log;
        try
        {
            UnityHost.Build(() =>
            {
                var dev = Child("Developer", null);
                Scenes.Add<SecretDebugMenuUnlock>(dev);
                Scenes.Add<TestInputDifferences>(dev);
                Scenes.Add<SettingsReader>(dev);
                Scenes.Add<ReadManifest>(dev);
                Scenes.Add<TVOSDebugMenu>(dev);
            });
            Finger.Frames(1);
            // The data directory is fresh, so the settings reader finds no settings.txt and logs
            // that.
            Assert.Contains("Cannot read settings.txt because it doesn't exist", logs);

            // A finger moved by (64, 36) px with no axis input: the logged difference is the normalised move.
            Finger.Touch(new Vector2(640, 360));
            Finger.Frames(1);
            Finger.Touch(new Vector2(704, 396));
            Finger.Frames(1);
            Finger.Release();
            Assert.Contains("Input diff: 0.1, 0.1", logs);

            // The developer hotkeys belong to the Develop branch: on this one they do nothing.
            Key(KeyCode.LeftControl);
            // captureFramerate stays 0, which shows that the Left Control hotkey did nothing.
            Assert.Equal(0, Time.captureFramerate);

            // Swiping up in the tvOS debug menu wraps to its last entry.
            EasyInputHelper.RaiseSwipe(new InputTouch { swipeType = EasyInputConstants.SWIPE_TYPE.Up });
            var dbg = UnityEngine.Object.FindObjectOfType<TVOSDebugMenu>();
            // menuPosition is private, so it is read through reflection. Swiping up from the first
            // entry wraps to index 18.
            Assert.Equal(18, (int)typeof(TVOSDebugMenu).GetField("menuPosition", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(dbg));
        }
        finally
        {
            Application.logMessageReceived -= log;
        }

        // Two fingers at each edge, then release: the debug menu flag is set (and the developer settings on).
        Touches(new Vector2(40, 300), new Vector2(60, 400), new Vector2(1240, 300), new Vector2(1230, 400));
        UnityHost.SetTouches();
        Finger.Frames(1);
        Assert.True(MainScript.instance.showMenu);
        Assert.True(MainScript.instance.developerSettings.enabled);

        MainScript.instance.UnlockAllLevels();
        // The final level is excluded from the check; all other icons must be Finished after
        // UnlockAllLevels.
        Assert.All(Scenes.Selection.levelIcons.Values.Where(i => !i.isFinalLevel), i => Assert.Equal(IconState.Finished, i.iconState));   // all but the final level

        // Six fingers in the middle: the saves are deleted and the game starts over from scene 0.
        Touches(Enumerable.Range(0, 6).Select(i => new Vector2(300 + 100 * i, 360)).ToArray());
        UnityHost.SetTouches();
        // The reset loads scene 0 straight away, before any frame runs.
        Assert.Equal(0, UnityEngine.SceneManagement.SceneManager.GetActiveScene().buildIndex);
        Launch.Until("Alive", 900);
        Assert.True(MainScript.instance.InFirstLevelForTheFirstTime);
        // levels.xml is rewritten without any level entries, so the game treats level 001 as never
        // played.
        Assert.DoesNotContain("SaveEntry level", File.ReadAllText(Path.Combine(data, "levels.xml")));
    }

    [Fact]
    public void PhotostudioCameraWritesBothShotsWithXRay()
    {
        var data = Launch.Game();
        SpriteRenderer xray = null;
        PhotostudioCamera studio = null;
        UnityHost.Build(() =>
        {
            var cam = Child("Photostudio Camera", null);
            cam.AddComponent<Camera>().orthographic = true;
            studio = Scenes.Add<PhotostudioCamera>(cam);
            // Both shots are written into the test's data directory at a small 64 by 32 size.
            studio.path = Path.Combine(data, "test.png");
            studio.pathAlpha = Path.Combine(data, "test-alpha.png");
            studio.resolution = new Vector2(64, 32);
            var holder = Child("XRay Holder", null);
            Scenes.Add<CreateXRayMaterial>(holder);
            xray = Art("XRay Child", holder.transform);
        });
        Finger.Frames(1);
        // Pressing A takes the shots. The frame after it lets the x-ray and camera changes be
        // undone.
        Key(KeyCode.A);
        Finger.Frames(1);
        Assert.True(File.Exists(studio.path));
        Assert.True(File.Exists(studio.pathAlpha));
        Assert.Equal("Sprites/Default", xray.material.shader.name);     // the x-ray look is off again for the next shot
        // The camera's render target is cleared again after the shots.
        Assert.Null(studio.GetComponent<Camera>().targetTexture);

        // With the x-ray object gone, a second press writes both shots again.
        UnityEngine.Object.Destroy(xray.transform.parent.gameObject);
        // The alpha shot is deleted so that its reappearance proves the second press wrote it.
        File.Delete(studio.pathAlpha);
        Finger.Frames(1);
        Key(KeyCode.A);
        Assert.True(File.Exists(studio.pathAlpha));
    }

    // ---- 8. The remaining behaviours ----

    [Fact]
    public void CameraFitting()
    {
        Launch.Game();
        Camera fitted = null, stretched = null, adopter = null;
        GameObject quad = null, locked = null;
        UnityHost.SetScreen(1024, 768);             // a 4:3 screen: the 16:9 camera is letterboxed
        UnityHost.Build(() =>
        {
            fitted = Child("Fitted Camera", null).AddComponent<Camera>();
            Scenes.Add<CameraScript>(fitted.gameObject).scaleToTargetAspect = true;
            stretched = Child("Stretched Camera", null).AddComponent<Camera>();
            stretched.orthographicSize = 10;
            Scenes.Add<StretchCamera>(stretched.gameObject);
            adopter = Child("Adopting Camera", null).AddComponent<Camera>();
            var a = Scenes.Add<Cameraadopter>(adopter.gameObject);
            a.otherCamera = Scenes.Camera;
            a.adoptPosition = true;
            quad = Child("Fullscreen Quad", null);
            Scenes.Add<FullscreenQuad>(quad).cam = Scenes.Camera;
            locked = Child("Locked", null);
            locked.transform.position = new Vector3(0, 0, 3);
            Scenes.Add<LockToPlayer>(locked);
        });
        Program.Run("move", "-11", "-3", "20");
        Finger.Frames(5);
        // Fitting 16:9 into the 4:3 screen uses (4/3)/(16/9) = 0.75 of the height, centred with
        // 0.125 bars above and below.
        Assert.Equal(new Rect(0, 0.125f, 1, 0.75f), fitted.rect);
        Assert.Equal(1f / 16f, stretched.projectionMatrix.m00, 5);
        Assert.Equal(Scenes.Camera.orthographicSize, adopter.orthographicSize);
        Assert.Equal(Scenes.Camera.transform.position, adopter.transform.position);
        // The quad covers the main camera's view: height 2 × orthographicSize and width that times
        // 16/9, which is orthographicSize × 32/9.
        Assert.Equal(new Vector3(Scenes.Camera.orthographicSize * 32f / 9f, Scenes.Camera.orthographicSize * 2, 0), quad.transform.localScale);
        var p = Scenes.Player.transform.position;
        // The locked object copies the player's x and y but keeps its own z of 3.
        Assert.Equal(new Vector3(p.x, p.y, 3), locked.transform.position);
    }

    [Fact]
    public void TransparencyAdopters()
    {
        Launch.Game();
        SpriteRenderer parent = null, child = null, reversed = null, shared = null;
        MeshRenderer mesh = null;
        ParticleSystemRenderer particles = null;
        TextMesh text = null;
        CanvasGroup canvas = null;
        GameObject tiles = null;
        UnityHost.Build(() =>
        {
            parent = Art("Parent", null);
            parent.color = new Color(1, 1, 1, 0.4f);
            child = Art("Child", parent.transform);
            Scenes.Add<ParentTransparencyAdopter>(child.gameObject).multiplicator = 0.5f;
            reversed = Art("Reversed", parent.transform);
            Scenes.Add<ParentTransparencyAdopter>(reversed.gameObject).reverseTransparency = true;
            shared = Art("Shared", parent.transform);
            Scenes.Add<SharedMaterialAdopter>(shared.gameObject);
            mesh = Child("Mesh", parent.transform).AddComponent<MeshRenderer>();
            mesh.sharedMaterial = new Material(Shader.Find("Sprites/Default"));
            Scenes.Add<MeshRendererParentTransparencyAdopter>(mesh.gameObject).multiplicator = 2;
            var ps = Child("Particles", parent.transform);
            ps.AddComponent<ParticleSystem>();
            particles = ps.GetComponent<ParticleSystemRenderer>();
            Scenes.Add<ParticlesParentTransparencyAdopter>(ps);
            text = Child("Text", parent.transform).AddComponent<TextMesh>();
            Scenes.Add<TextApplyParentTransparency>(text.gameObject);
            canvas = Child("Canvas", null).AddComponent<CanvasGroup>();
            Scenes.Add<CanvasTransparencyAdopter>(canvas.gameObject).model = parent;
            tiles = Child("Tiles", null);
            tiles.transform.localScale = new Vector3(3.4f, 1, 1);
            var tile = Art("Tile", null);
            tile.sprite = Sprite.Create(new Texture2D(4, 4, TextureFormat.ARGB32, false), new Rect(0, 0, 4, 4), new Vector2(0.5f, 0.5f), 4);
            Scenes.Add<UpdateUVs>(tiles).tileRenderer = tile;
        });
        Finger.Frames(2);
        // The parent's alpha is 0.4. The child gives 0.4 × 0.5 = 0.2, and the reversed child gives
        // 1 − 0.4 = 0.6.
        Assert.Equal(0.2f, child.color.a, 4);
        Assert.Equal(0.6f, reversed.color.a, 4);
        Assert.Same(parent.material, shared.sharedMaterial);
        // The mesh gives 0.4 × 2 = 0.8. The particles, text and canvas copy 0.4 unchanged.
        Assert.Equal(0.8f, mesh.material.color.a, 4);
        Assert.Equal(0.4f, particles.material.color.a, 4);
        Assert.Equal(0.4f, text.color.a, 4);
        Assert.Equal(0.4f, canvas.alpha, 4);
        // The tile sprite is 4 px at 4 px per unit, so one unit wide, and the x scale of 3.4 is
        // rounded down to 3 whole tiles.
        Assert.Equal(3f, tiles.transform.localScale.x, 4);     // rounded to whole tiles
    }

    [Fact]
    public void RotatingObjectTurnsWithTheGameTime()
    {
        Launch.Game();
        GameObject rotating = null;
        UnityHost.Build(() => Scenes.Add<RotatingObject>(rotating = Child("Rotating", null)));
        Finger.Frames(60);
        // Before the dot is held, game time stands still, so the object has not turned.
        Assert.Equal(0, rotating.transform.eulerAngles.z);          // the game stands still until the dot is held
        Program.Run("touchdot");
        Finger.Frames(75);
        Assert.True(rotating.transform.eulerAngles.z > 10, "turned " + rotating.transform.eulerAngles.z);
    }

    [Fact]
    public void ParticlesEmittingOnlyWhileMovingWatchTheirOwnObjectWhenGivenNone()
    {
        Launch.Game();
        ParticleSystem trail = null;
        UnityHost.Build(() =>
        {
            trail = Child("Trail", Player.instance.transform).AddComponent<ParticleSystem>();
            // No object to watch is given, so the emitter watches its own object, which is
            // parented to the player and moves with the dot.
            Scenes.Add<AdaptParticlesToGameSpeed>(trail.gameObject).onlyEmitIfMoving = true;
        });
        Finger.Frames(2);
        Assert.Equal(0, trail.GetEmissionRate());                   // the dot stands still
        Program.Run("touchdot");
        Finger.Frames(75);
        Program.Run("move", "-10", "-5", "15");
        Assert.True(trail.GetEmissionRate() > 0);
    }

    [Fact]
    public void LoadingSpinnerTurnsOnceInItsRotationDuration()
    {
        Launch.Game();
        Transform spinner = null;
        UnityHost.Build(() =>
        {
            var s = Scenes.Add<LoadingScreenRotation>(Art("Spinner", null).gameObject);
            s.rotationCurve = AnimationCurve.Linear(0, 0, 1, 1);
            s.scaleCurve = AnimationCurve.Linear(0, 1, 1, 1);
            spinner = s.transform;
        });
        Finger.Frames(1);
        float z = spinner.eulerAngles.z;
        Finger.Frames(30);                          // a quarter of the 2 s rotation, clockwise
        // Clockwise turning lowers z. The double modulo maps the drop into 0 to 360 across the
        // wrap: z going from 10 to 280 gives (−270 % 360 + 360) % 360 = 90.
        Assert.Equal(90, ((z - spinner.eulerAngles.z) % 360 + 360) % 360, 1);
    }

    [Fact]
    public void BlackToWhiteImageSwingsFromBlackToWhite()
    {
        Launch.Game();
        Image image = null;
        UnityHost.Build(() =>
        {
            image = Child("Glow", null).AddComponent<Image>();
            Scenes.Add<BlackToWhiteSinusCurve>(image.gameObject);
        });
        float darkest = 1, brightest = 0;
        for (int i = 0; i < 200; i++)               // a little over one swing (pi seconds)
        {
            Finger.Frames(1);
            // Every frame the colour must be a grey (r = g = b) at full alpha.
            Assert.Equal(new Color(image.color.r, image.color.r, image.color.r, 1), image.color);
            darkest = Math.Min(darkest, image.color.r);
            brightest = Math.Max(brightest, image.color.r);
        }
        Assert.True(darkest < 0.01f && brightest > 0.99f, darkest + " .. " + brightest);
    }

    [Fact]
    public void UIFadeInShowsTheCanvasAfterItsWait()
    {
        Launch.Game();
        CanvasGroup fade = null;
        UnityHost.Build(() =>
        {
            fade = Child("Fade", null).AddComponent<CanvasGroup>();
            var f = Scenes.Add<UIFadeIn>(fade.gameObject);
            f.waitTime = 0.5f;
            f.fadeInTime = 0.5f;
        });
        // 30 frames are 0.5 s, the whole wait, so alpha is still 0.
        Finger.Frames(30);
        Assert.Equal(0, fade.alpha);
        Finger.Frames(15);
        // 15 more frames are 0.25 s into the 0.5 s fade, which gives half alpha.
        Assert.Equal(0.5f, fade.alpha, 1);
        Finger.Frames(30);
        Assert.Equal(1, fade.alpha);
    }

    [Fact]
    public void CollectedDotEffectsComeFromThePool()
    {
        GameObject effect = null;
        Launch.Game(() =>
        {
            effect = Child("Dot Collected Effect", Prefabs().transform);
            effect.AddComponent<ParticleSystem>();
            // The pool is set to two instances of the effect before DefaultContent builds the
            // level.
            UnityEngine.Object.FindObjectOfType<InstancePoolHandler>().pool = new[] { new InstancePoolHandler.PrefabPool { prefab = effect, numberOfInstances = 2 } };
            Scenes.Player.dotCollectedEffect = effect;
            Scenes.DefaultContent();
        });
        var pool = InstancePoolHandler.instance.transform;
        Func<Transform[]> shown = () => Player.instance.GetComponentsInChildren<Transform>().Where(t => t.name.StartsWith(effect.name)).ToArray();
        // The pool is filled at start, so both instances sit under the pool's transform.
        Assert.Equal(2, pool.childCount);
        Program.Run("touchdot");
        Finger.Frames(75);
        Program.Run("move", "-12", "0", "20");
        Program.Run("move", "-13", "4", "20");
        Finger.Frames(20);
        // The first collect takes one instance out of the pool and shows it under the player.
        Assert.Single(shown());
        Assert.Equal(1, pool.childCount);

        Program.Run("move", "-3", "6", "30");
        Program.Run("move", "3", "-6", "40");
        Finger.Frames(20);
        Assert.Equal(3, shown().Length);
        Assert.Equal(1, pool.childCount);           // emptied by the second, refilled by the third
    }

    [Fact]
    public void MenuIconsTurnUprightWhenTheDeviceTurnsToPortrait()
    {
        Launch.Game();
        var restart = GameObject.Find("Restart").transform;
        Assert.Equal(0, restart.localEulerAngles.z);
        UnityHost.SetDeviceOrientation(DeviceOrientation.Portrait);
        // 120 frames leave enough time for the 90-degree turn, which takes 1.8 s at that speed.
        Finger.Frames(120);                         // at 50 degrees a second
        Assert.Equal(90, restart.localEulerAngles.z, 2);
    }

    [Fact]
    public void TranslateTextShowsTheSystemLanguage()
    {
        Launch.Game();
        Text text = null;
        UnityHost.Build(() =>
        {
            text = Child("Title", null).AddComponent<Text>();
            Scenes.Add<TranslateText>(text.gameObject).textPieces = new[]
            {
                new TranslateText.TextPiece { language = SystemLanguage.German, text = "Hallo" },
                new TranslateText.TextPiece { language = SystemLanguage.English, text = "Hello" },
            };
        });
        Assert.Equal("Hello", text.text);
    }

    [Fact]
    public void UnparentObjectDetachesFromItsParent()
    {
        Launch.Game();
        GameObject loose = null;
        // The object is created under the GUI, and UnparentObject detaches it while the scene is
        // being built.
        UnityHost.Build(() => Scenes.Add<UnparentObject>(loose = Child("Loose", Scenes.Gui.transform)));
        Assert.Null(loose.transform.parent);
    }

    [Fact]
    public void RenderEffectsAndGeneratedLevel()
    {
        // The scene with its trail on: the particle camera's trail texture renders at a quarter size.
        Scenes.Content = Scenes.DefaultContent;
        Program.Launch();
        // Scene 1 is registered again with the trail turned on before the game scene is built, so
        // the particle camera sets up its trail texture.
        UnityHost.RegisterScene(1, "Game", () => { Scenes.BuildGame(); Scenes.MainScript.renderSettings.trail = true; });
        Launch.Until("Alive");
        var blur = Scenes.MainScript.particleCamera;
        Assert.Equal(blur.fadeSpeed, blur.material.GetFloat("_Fade"));
        Assert.Equal(blur.capValue, blur.material.GetFloat("_Clamp"));
        var cam = blur.GetComponent<Camera>();
        // At 1280 by 720 the texture is a quarter size in each direction: 320 by 180. Resizing to
        // 1024 by 768 gives 256 by 192 on the next frame.
        Assert.Equal(new[] { 320, 180 }, new[] { cam.targetTexture.width, cam.targetTexture.height });
        UnityHost.SetScreen(1024, 768);
        Finger.Frames(1);
        Assert.Equal(new[] { 256, 192 }, new[] { cam.targetTexture.width, cam.targetTexture.height });

        // A random level: five collectables and enemies up to the target difficulty, each in its own grid cell.
        var prefabs = Prefabs();
        var collectables = Child("Collectables", prefabs.transform);
        for (int i = 1; i <= 5; i++) Child("Collectable" + i, collectables.transform);
        var enemy = Child("Enemy", prefabs.transform);
        var level = Child("Random Level", null);
        RandomizedLevelGenerator gen = null;
        UnityHost.Build(() =>
        {
            gen = Scenes.Add<RandomizedLevelGenerator>(Child("Generator", null));
            // One random level is generated under "Random Level" with a target difficulty of 8.
            gen.randomLevels = new[] { new RandomizedLevelGenerator.Level { parent = level.transform, targetDifficulty = 8 } };
            gen.resources = new RandomizedLevelGenerator.Resources
            {
                collectablesPrefab = collectables,
                elements = new[]
                {
                    new RandomizedLevelGenerator.LevelElementType { name = "Collectable", enemy = false },
                    new RandomizedLevelGenerator.LevelElementType { name = "Enemy", prefab = enemy, difficulty = 1 },
                },
            };
        });
        var l = gen.randomLevels[0];
        Assert.Equal(8, l.actualDifficulty);
        Assert.Equal(3, level.transform.childCount - 1);
        var placed = level.GetComponentsInChildren<Transform>().Where(t => t.name.StartsWith("Enemy") || t.parent && t.parent.name.StartsWith("Collectables")).Select(t => t.position).ToList();
        // Eight objects are placed in all, and no two share a position.
        Assert.Equal(8, placed.Count);
        Assert.Equal(8, placed.Distinct().Count());
        // Whole values of x/4 + 5 put every x on a 4-unit grid. The shift by 5 keeps the value
        // non-negative for x ≥ −20, since C#'s % keeps the sign.
        Assert.All(placed, p => Assert.Equal(0, (p.x / 4 + 5) % 1, 4));
        // The grid marks exactly one occupied cell for each placed object.
        Assert.Equal(8, l.occupiedGrid.Cast<bool>().Count(b => b));
    }

    // ---- helpers ----

    // Saves of an earlier session in which level 001 was won; the game resumes on the map.
    static string Resumed()
    {
        // A unique temporary directory keeps each test's saves apart.
        var data = Path.Combine(Path.GetTempPath(), "aliveinmaze-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(data);
        // The save is written with the current VersionNumber.Version, a win on level 1 and
        // lastPlayedLevelId 1.
        File.WriteAllText(Path.Combine(data, "levels.xml"), "<?xml version=\"1.0\" encoding=\"utf-8\"?><SaveEntryContainer><lastPlayedLevelIdVersionNumber>"
            + VersionNumber.Version + "</lastPlayedLevelIdVersionNumber><versionNumber>" + VersionNumber.Version + "</versionNumber><soundActivated>true</soundActivated>"
            + "<lastPlayedLevelId>1</lastPlayedLevelId><SaveEntries><SaveEntry level=\"1\"><winPoints>1</winPoints><time>3</time><versionNumber>" + VersionNumber.Version
            + "</versionNumber><numberOfDeaths>0</numberOfDeaths><goldDots>0</goldDots></SaveEntry></SaveEntries><piracyChecked>true</piracyChecked></SaveEntryContainer>");
        Scenes.Content = Scenes.DefaultContent;
        Program.Launch(data);
        // The launch must reach the map within the limit, which is where the tests using this
        // helper start.
        Launch.Until("map", 900);
        return data;
    }

    static void PlayLevelTwo()
    {
        Program.Run("touchicon", "2");
        Finger.Frames(10);
        Finger.Release();
        Launch.Until("Alive");
    }

    static void Key(KeyCode key)
    {
        // The key is down for one frame and up for the next, so both changes fall in frames of
        // their own.
        UnityHost.SetKey(key, true);
        Finger.Frames(1);
        UnityHost.SetKey(key, false);
        Finger.Frames(1);
    }

    static void Touches(params Vector2[] at)
    {
        // Every finger gets its index as fingerId and the Began phase in a single frame. Callers
        // lift them afterwards with an empty SetTouches.
        UnityHost.SetTouches(at.Select((p, i) => new Touch { fingerId = i, position = p, phase = TouchPhase.Began }).ToArray());
        UnityHost.Step(1);
    }

    static GameObject Child(string name, Transform parent)
    {
        var go = new GameObject(name);
        // The parent is set only when one is given. The zero local position then puts an
        // unparented object at the world origin.
        if (parent) go.transform.parent = parent;
        go.transform.localPosition = Vector3.zero;
        return go;
    }

    static SpriteRenderer Art(string name, Transform parent)
    {
        var sr = Child(name, parent).AddComponent<SpriteRenderer>();
        // Each sprite gets its own material with the Sprites/Default shader, which the material
        // and shader checks in the tests above compare against.
        sr.sharedMaterial = new Material(Shader.Find("Sprites/Default"));
        return sr;
    }

    // An inactive holder: its children act as prefab assets.
    static GameObject Prefabs()
    {
        var go = new GameObject("Prefabs");
        go.SetActive(false);
        return go;
    }
}
