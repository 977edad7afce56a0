// Issue 8: the level map (progression, selection, navigation, what the map shows, previews, credits, tutorial lines).
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Drives the game through scripted launches, finger input and frame steps to check the level map:
/// how its icons are registered, how a win changes icon states, save data and preview files, how
/// drags, flicks, pinches and taps move the camera within limits, and what the map shows around the
/// icons. Quick builds small one-gate levels, Win replays a run through such a gate to the map, and
/// LaunchWith applies a scene change after Scenes.BuildGame. Most tests pass level content to
/// Launch.Game, call Win, then read LevelSelectionCreator.Instance or the icons. Content, scene
/// registrations and static handlers must be in place before the launch or step that uses them.
/// </summary>
public class MapTests
{
    // A level whose gate opens at once (no collectables needed): start at (-10,0), gate at (10,0).
    static Scenes.Level Quick(int number, Vector2 mapPosition)
    {
        // Level number and id go together here: Icon(number) and levelIcons[id] both find this
        // level later.
        var l = Scenes.AddLevel(number, "Level " + number, new Vector2(-10, 0), mapPosition);
        Scenes.AddGate(l, new Vector2(10, 0), 0);
        return l;
    }

    [Fact]
    public void TheMapIsBuiltFromTheScenesLevelIcons()
    {
        // Map mode: the scene's map moves under the menu and every MapLevel icon is registered by its level id.
        Launch.Game();
        var map = LevelSelectionCreator.Instance;
        Assert.Same(map.menu.transform, Scenes.Map.transform.parent);
        Assert.Equal(new[] { 1, 2, 839, 882, 883, GameCenter.FINAL_LEVEL_ID }, map.levelIcons.Keys.OrderBy(k => k).ToArray());
        // Same instance, not an equal copy: the map registers the scene's own icon component.
        Assert.Same(Icon(2), map.levelIcons[2]);
        Assert.False(map.menu.activeSelf);                                 // in a level, the menu is off

        // Standard mode: a SquareSort grid of levelSelection.levelIcon copies, one per level in id order, registered
        // by its level's id, each unlocking the next; the first level's copy is unlocked and it is played.
        LaunchWith(Scenes.DefaultContent, () => Scenes.Selection.menuType = LevelSelectionCreator.MenuType.Standard);
        map = LevelSelectionCreator.Instance;
        Assert.All(Scenes.Levels, l => Assert.Same(l.Root, map.levelIcons[l.Id].referencedLevel));
        LevelIcon one = map.levelIcons[1], two = map.levelIcons[2];
        Assert.All(new[] { one, two }, i => Assert.Same(map.menu.transform, i.transform.parent));
        Assert.NotNull(map.menu.transform.Find("Sqs").GetComponent<SquareSort>());
        // Neighbouring copies in the grid sit one standardItemSize apart in x.
        Assert.Equal(map.levelSelection.standardItemSize, two.transform.localPosition.x - one.transform.localPosition.x);
        // Level 1 unlocks exactly level 2 and nothing else, so the chain follows id order.
        Assert.Equal(new[] { two }, one.unlockLevels);
        Assert.Equal(IconState.Unlocked, one.iconState);
        Assert.Equal(IconState.Locked, two.iconState);
        // The first copy is the current icon, so play begins in level 1.
        Assert.Same(one, MainScript.instance.CurrentLevelIcon);
    }

    // Plays the current level through its gate and runs until the map is ready for a tap.
    static void Win(bool toMap = true)
    {
        // The move goes to (10,0), where Quick puts the gate, so Win only finishes levels laid out
        // with their gate there.
        Program.Run("touchdot");
        Finger.Frames(75);
        Program.Run("move", "10", "0", "40");
        Finger.Frames(10);
        Finger.Release();
        // Win(false) stops after the release, for a caller that waits for something other than the
        // map, such as the credits.
        if (toMap) Launch.Until("map", 1800);
    }

    // Launch.Game with a change to the game scene as its file would hold it (applied after Scenes.BuildGame).
    static void LaunchWith(System.Action content, System.Action scene)
    {
        Scenes.Content = content;
        Program.Launch();
        // The change runs inside the builder, after BuildGame, so it sees the built objects just
        // as a saved scene would hold them.
        UnityHost.RegisterScene(1, "Game", () => { Scenes.BuildGame(); scene(); });
        // Waits up to 900 frames for the Alive state before the test goes on.
        Launch.Until("Alive", 900);
    }

    static LevelIcon Icon(int number)
    {
        return Scenes.LevelByNumber(number).Icon;
    }

    [Fact]
    public void FinishingALevelUnlocksItsLinks()
    {
        Launch.Game(() =>
        {
            var first = Quick(1, Vector2.zero);
            var next = Quick(2, new Vector2(60, 0));
            var gold = Quick(3, new Vector2(0, 60));
            var blocked = Quick(4, new Vector2(-60, 0));
            // Levels 2 and 4 are linked from level 1; level 3 is reachable only through
            // goldUnlockLevels, and level 4 also needs level 3 finished.
            Scenes.Link(first, next);
            Scenes.Link(first, blocked);
            first.Icon.goldUnlockLevels.Add(gold.Icon);
            blocked.Icon.requiredFinishedLevels = new[] { gold.Icon };
        });
        // Before the win, a linked level is still locked.
        Assert.Equal(IconState.Locked, Icon(2).iconState);

        Win();
        // Read right after the win, so the icon's shown win points can be compared with what was
        // saved.
        var saved = SaveAndLoad.GetSaveEntry(1);
        Assert.Equal(IconState.Finished, Icon(1).iconState);
        Assert.Equal(IconState.Unlocked, Icon(2).iconState);
        Assert.Equal(IconState.Locked, Icon(3).iconState);         // no gold dots collected
        // Two lines, one for each Link from level 1 (to 2 and to 4); the gold unlock draws none.
        Assert.Equal(2, Icon(1).GetComponentsInChildren<ConnectionLine>().Length);
        Assert.All(Icon(1).GetComponentsInChildren<ConnectionLine>(), l => Assert.Equal(15, l.transform.localScale.y));
        Assert.NotNull(Icon(2).cl);
        // The win points agree three ways: the save entry, the icon's count and the number of
        // active win-point objects.
        Assert.Equal(saved.winPoints, Icon(1).AchievedWinPoints);
        Assert.Equal(saved.winPoints, Icon(1).winPoints.Count(w => w.activeSelf));

        // Level 4 needs level 3 finished: a tap flashes it red and does not start it.
        bool flashed = false;
        // The |= keeps flashed true once any call passed true, so a later call with false does not
        // clear it.
        BoolCallback onFlash = v => flashed |= v;
        LevelIcon.OnFlashRed += onFlash;
        Program.Run("touchicon", "4");
        Finger.Frames(5);
        Finger.Release();
        Finger.Frames(60);
        // The click effect still appears for a level that cannot start.
        Assert.NotNull(GameObject.Find("Level Click Effect(Clone)"));
        // OnFlashRed is static, so the handler is removed before asserting; otherwise it would
        // stay subscribed into later tests.
        LevelIcon.OnFlashRed -= onFlash;
        Assert.True(flashed);
        Assert.False(MainScript.instance.InGame);
        Assert.NotEqual(4, MainScript.instance.CurrentLevelId);
    }

    [Fact]
    public void ATapOnAnIconStartsItsLevelLoadingItsWorldFirst()
    {
        // Level 2 lies in world 2 (scene 2), which is not loaded until its icon is tapped.
        UnityHost.RegisterScene(2, "Wastelands", () =>
        {
            // The real level comes with scene 2: a root with the same 002__Far name, tagged Level,
            // inactive until used, with a StartArea child at (-10,0).
            var far = new Scenes.Level { Root = new GameObject("002__Far") };
            far.Root.tag = "Level";
            Scenes.Add<LevelAttributes>(far.Root);
            far.Root.SetActive(false);
            var start = new GameObject("StartArea");
            start.tag = "StartArea";
            start.transform.parent = far.Root.transform;
            start.transform.localPosition = new Vector3(-10, 0, 0);
            Scenes.AddGate(far, new Vector2(10, 0), 0);
        });
        Launch.Game(() =>
        {
            var first = Quick(1, Vector2.zero);
            // In the game scene only an icon exists: with referencedLevel null and world set to
            // Wastelands, the tap has to load world 2 before level 2 can start.
            var far = new Scenes.Level { Root = new GameObject("002__Far") };     // only names the icon: no level here
            far.Icon = Scenes.AddIcon(far, new Vector2(60, 0));
            far.Icon.referencedLevel = null;
            far.Icon.world = Worlds.Wastelands;
            // Added to Scenes.Levels so Link and Icon(2) can find it.
            Scenes.Levels.Add(far);
            Scenes.Link(first, far);
        });
        Win();
        // After the win level 2 is unlocked, yet MainScript holds no level under id 2 while world
        // 2 is unloaded.
        Assert.False(MainScript.instance.levels.ContainsKey(2));

        Program.Run("touchicon", "2");
        Finger.Frames(5);
        Finger.Release();
        Launch.Until("Alive", 900);
        Assert.Equal(2, MainScript.instance.CurrentLevelId);
        Assert.True(MainScript.instance.levels.ContainsKey(2));
        // The name comes from the loaded root with its number prefix and double underscore
        // removed: 002__Far gives Far.
        Assert.Equal("Far", MainScript.instance.CurrentLevelName);
        // The root sits at the origin, so the StartArea's local (-10,0,0) is also the player's
        // world position.
        Assert.Equal(new Vector3(-10, 0, 0), Player.instance.transform.position);
    }

    // Two fingers (ids 0 and 1) put down at A and B and slid over n frames to a and b, then lifted.
    static void Pinch(Vector2 A, Vector2 B, Vector2 a, Vector2 b, int n)
    {
        // i runs from 0 to n inclusive, so n+1 frames: frame 0 is Began at A and B, the last is
        // Moved exactly to a and b; with n = 10 each finger covers a tenth of the way per frame.
        for (int i = 0; i <= n; i++)
        {
            var phase = i == 0 ? TouchPhase.Began : TouchPhase.Moved;
            UnityHost.SetTouches(new Touch { fingerId = 0, position = Vector2.Lerp(A, a, (float)i / n), phase = phase },
                new Touch { fingerId = 1, position = Vector2.Lerp(B, b, (float)i / n), phase = phase });
            UnityHost.Step(1);
        }
        // Both fingers end where they stopped, then the touch list is emptied so later frames see
        // no fingers.
        UnityHost.SetTouches(new Touch { fingerId = 0, position = a, phase = TouchPhase.Ended }, new Touch { fingerId = 1, position = b, phase = TouchPhase.Ended });
        UnityHost.Step(1);
        UnityHost.SetTouches();
    }

    [Fact]
    public void TheMapIsDraggedFlickedPinchedAndKeptInsideTheUnlockedArea()
    {
        Launch.Game(() => Scenes.Link(Quick(1, Vector2.zero), Quick(2, new Vector2(60, 0))));
        Win();
        var map = LevelSelectionCreator.Instance;
        // After a win the camera stands at the MapDrag zoom, whose factor is zoomLevels[1].
        Assert.Equal(LevelSelectionCreator.ZoomLevels.MapDrag, map.currentZoomLevel);     // zoomed out to the map after the win
        Assert.Equal(map.zoomLevels[1], map.CameraZoomFactor);

        // Drag left and let go while moving: the map follows and coasts on.
        Finger.Frames(1);
        float x0 = map.CurrentCameraPosition.x;
        Finger.Touch(new Vector2(1100, 100));
        Finger.Frames(1);
        // The finger moves left from x 1100 to 700 over 6 frames; the asserts expect the camera x
        // to rise, so the map follows the finger while the camera moves the other way.
        Finger.Slide(new Vector2(700, 100), 6);
        Finger.Release();
        // Taken at the release, so the coasting afterwards is measured apart from the drag itself.
        float released = map.CurrentCameraPosition.x;
        Finger.Frames(30);
        Assert.True(released > x0 + 10, "drag: " + x0 + " -> " + released);
        Assert.True(map.CurrentCameraPosition.x > released + 1, "flick: " + released + " -> " + map.CurrentCameraPosition.x);

        // Far drags stop at the unlocked area (icons at x 0..60 plus the allowed offset).
        for (int i = 0; i < 4; i++)
        {
            Finger.Touch(new Vector2(1200, 100));
            Finger.Frames(1);
            Finger.Slide(new Vector2(100, 100), 10);
            Finger.Release();
            Finger.Frames(60);
        }
        // PlayableArea.z is the right camera limit here, matched to two decimal places.
        Assert.Equal(map.PlayableArea.z, map.CurrentCameraPosition.x, 2);
        var tap = new Touch { fingerId = 0, position = new Vector2(1200, 100), phase = TouchPhase.Began };
        // A tap with no movement must not push the camera past the limit either.
        UnityHost.SetTouches(tap, new Touch { fingerId = 0, position = tap.position, phase = TouchPhase.Ended });   // down and up in one frame
        UnityHost.Step(1);
        Finger.Frames(30);
        Assert.Equal(map.PlayableArea.z, map.CurrentCameraPosition.x, 2);

        // Pinching the fingers together zooms out; far enough, the whole world is shown.
        float zoom = map.CameraZoomFactor;
        // The fingers close from 480 px apart to 280 px apart; this raises CameraZoomFactor but
        // must leave it below 0.5.
        Pinch(new Vector2(400, 300), new Vector2(880, 300), new Vector2(500, 300), new Vector2(780, 300), 10);
        Assert.True(map.CameraZoomFactor > zoom && map.CameraZoomFactor < 0.5f, "pinch: " + zoom + " -> " + map.CameraZoomFactor);
        Finger.Frames(60);
        // A far bigger pinch, from 1080 px apart to 80 px, followed by 120 frames, reaches the
        // fully zoomed-out state.
        Pinch(new Vector2(100, 300), new Vector2(1180, 300), new Vector2(600, 300), new Vector2(680, 300), 10);
        Finger.Frames(120);
        Assert.True(map.FullyZoomedOut);
        Assert.Equal(LevelSelectionCreator.ZoomLevels.CurrentWorldFullyVisible, map.currentZoomLevel);
    }

    static Sprite Preview(int number)
    {
        // GetComponentsInChildren leaves out inactive objects, so an inactive or absent
        // levelPreview child gives null.
        var preview = Icon(number).GetComponentsInChildren<Transform>().FirstOrDefault(t => t.name == "levelPreview");
        return preview ? preview.GetComponent<SpriteRenderer>().sprite : null;
    }

    [Fact]
    public void AWinWritesTheLevelPreviewAndALaterRunLoadsItBack()
    {
        // Launch.Game returns the data folder, where the preview file is expected.
        string data = Launch.Game(() => Scenes.Link(Quick(1, Vector2.zero), Quick(2, new Vector2(60, 0))));
        // The file name carries the level id: level 1 gives level_preview_1.png.
        string png = Path.Combine(data, "level_preview_1.png");
        Assert.False(File.Exists(png));
        Win();
        Assert.True(File.Exists(png));
        int width = ScreenshotCamera.instance.screenShot.width;
        // The preview sprite has the screenshot's width, so it was made from that capture.
        Assert.Equal(width, Preview(1).texture.width);

        // Reads MapSelection's private static clickEvent by reflection and counts its handlers;
        // GetInvocationList needs at least one subscriber, as a null field would throw.
        System.Func<int> tapHandlers = () => ((System.Delegate)typeof(MapSelection).GetField("clickEvent", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null)).GetInvocationList().Length;
        int handlers = tapHandlers();
        Program.Run("relaunch");
        Launch.Until("map", 900);
        // The same count after the relaunch: the old map leaves no extra handler on the static
        // event.
        Assert.Equal(handlers, tapHandlers());
        // The new run reads back the file written after the win; level 2 was never won, so it has
        // none.
        Assert.Equal(width, Preview(1).texture.width);
        Assert.Null(Preview(2));
    }

    [Fact]
    public void WinningTheFinalLevelShowsTheCreditsAndATapOpensTheirUrl()
    {
        Launch.Game(() =>
        {
            var last = Quick(1, Vector2.zero);
            last.Icon.isFinalLevel = true;
            last.Icon.finalLevelEffectPrefab = new GameObject("Final Level Effect");
        });
        // Found before the win, so its creditsUrl can be compared with the URL opened later.
        var credits = Object.FindObjectOfType<Credits>();        // the scene's, with its credits screen
        bool won = false;
        CallbackHandler.instance.OnFinalLevelWon += () => won = true;
        // Cleared so the final assert sees only the URL opened in this test.
        UnityHost.OpenedUrls.Clear();

        Win(false);
        Finger.Frames(600);                                    // the zoom out to the map, where the credits open
        var screen = GameObject.Find("Credits Screen(Clone)");
        Assert.True(won);
        Assert.NotNull(screen);
        // While the credits show, the menu takes no input.
        Assert.False(MainScript.instance.MenuControllable);
        Finger.Frames(620);                                    // the credits cannot be skipped for 10 s
        // No URL is opened before the unskippable time has passed.
        Assert.Empty(UnityHost.OpenedUrls);

        Finger.Touch(new Vector2(100, 650));                   // away from the icon
        Finger.Frames(20);
        Finger.Release();
        // Exactly one URL, the Credits component's, and the credits screen is hidden after the
        // tap.
        Assert.Equal(new[] { credits.creditsUrl }, UnityHost.OpenedUrls);
        Assert.False(screen.activeSelf);
        Launch.Until("map");                                   // the map takes taps again
    }

    [Fact]
    public void TutorialLinesLeadToTheCollectableThenToTheOpenGate()
    {
        // One collectable, an enemy at (-4,-4) and a gate waiting for one collectable; the
        // tutorial setting is applied after BuildGame.
        LaunchWith(() =>
        {
            var first = Scenes.AddLevel(1, "First", new Vector2(-10, 0), Vector2.zero);
            Scenes.AddCollectable(first, new Vector2(-10, 5));
            Scenes.AddEnemy(first, new Vector2(-4, -4), 1);
            Scenes.AddGate(first, new Vector2(10, 0), 1);
        }, () => Scenes.MainScript.showTutorialLines = MainScript.TutorialLines.ShowInFirstLevel);
        // Names of the objects at each line's b end, sorted so the order in which lines were made
        // does not matter.
        System.Func<string[]> targets = () => Object.FindObjectsOfType<ConnectionLine>().Select(l => l.b.name).OrderBy(n => n).ToArray();

        // The level's objects come back after a death, now with the tutorial running: a line to the collectable.
        Program.Run("touchdot");
        Finger.Frames(75);
        // Steering onto the enemy at (-4,-4) kills the player, which brings the level's objects
        // back.
        Program.Run("move", "-4", "-4", "20");
        Finger.Frames(10);
        Finger.Release();
        Launch.Until("Alive");
        Finger.Frames(5);
        // Only the collectable: the gate still waits for it.
        Assert.Equal(new[] { "Collectable1" }, targets());

        // Collected, its line goes; the gate opens with lines to it and its two obstacles.
        Program.Run("touchdot");
        Finger.Frames(75);
        // Steers to the collectable at (-10,5) and keeps the finger down for 150 frames, long
        // enough for the gate to open.
        Program.Run("move", "-10", "5", "30");
        Finger.Frames(150);
        // Three targets, sorted by name: the gate and its two obstacles.
        Assert.Equal(new[] { "Gate", "Left Obstacle", "Right Obstacle" }, targets());
    }

    static T Piece<T>(string name, Transform parent = null) where T : Component
    {
        var go = new GameObject(name);
        go.transform.parent = parent;
        // Every piece gets a SpriteRenderer with its own Sprites/Default material before T is
        // added; with no parent it sits at the scene root.
        go.AddComponent<SpriteRenderer>().sharedMaterial = new Material(Shader.Find("Sprites/Default"));
        return Scenes.Add<T>(go);
    }

    [Fact]
    public void TheMapShowsScorePointerAssetsMapObjectsAndAnimatedIconsAndSwitchesWorld()
    {
        // Assigned inside the content callback, so the test can reach it after the launch.
        Spin spin = null;
        Launch.Game(() =>
        {
            var second = Quick(2, new Vector2(60, 0));
            Scenes.Link(Quick(1, Vector2.zero), second);
            spin = Piece<Spin>("Tower", second.Icon.transform);            // a map object revealed with level 2
            // Linear(0,1,1,1) is flat at 1, so scale and spin speed both stay 1.
            spin.scaleCurve = spin.spinSpeedCurve = AnimationCurve.Linear(0, 1, 1, 1);
            var tower = Scenes.Add<MapObject>(spin.gameObject);
            // Equal bounds fix the interval at 0.2.
            tower.minInterval = tower.maxInterval = 0.2f;
        });
        // Made after the launch with a collider, as a world icon for world 2.
        var world = Piece<WorldIcon>("World 2");
        world.gameObject.AddComponent<CircleCollider2D>();
        world.worldId = 2;
        // Hidden while level 2 is still locked.
        Assert.False(spin.gameObject.activeSelf);

        Win();
        var map = LevelSelectionCreator.Instance;
        var pointer = Object.FindObjectOfType<LevelIconPointer>().GetComponent<SpriteRenderer>();     // the scene's, on the map
        var assets = Object.FindObjectOfType<FixedMenuAssets>();
        var assetChild = assets.GetComponentInChildren<SpriteRenderer>();
        // The shown score equals PurseDotCreator's score, which equals level 1's win points, the
        // only level finished.
        Assert.Equal(PurseDotCreator.instance.Score.ToString(), Object.FindObjectOfType<DisplayScoreNumber>().GetComponent<TextMesh>().text);
        Assert.Equal(Icon(1).AchievedWinPoints, PurseDotCreator.instance.Score);
        Assert.True(assets.transform.localScale.x > 2);
        // The child's alpha follows the camera zoom factor, to three decimals.
        Assert.Equal(map.CameraZoomFactor, assetChild.color.a, 3);
        Assert.True(spin.gameObject.activeInHierarchy);
        // Level 2's icon animation material; its glow must change within 30 frames, as must the
        // tower's rotation.
        var unfinished = Icon(2).GetComponentInChildren<IconAnimation>().GetComponent<SpriteRenderer>().material;
        float glow = unfinished.GetFloat("_GlowStrength");
        var turn = spin.transform.rotation;
        Finger.Frames(30);
        Assert.NotEqual(glow, unfinished.GetFloat("_GlowStrength"));
        Assert.NotEqual(turn, spin.transform.rotation);

        // Dragged away from the unfinished level 2, the arrow to it fades in.
        Assert.True(pointer.color.a < 0.1f);
        for (int i = 0; i < 3; i++)
        {
            Finger.Touch(new Vector2(1200, 600));
            Finger.Frames(1);
            Finger.Slide(new Vector2(100, 600), 10);
            Finger.Release();
            Finger.Frames(60);
        }
        Assert.True(pointer.color.a > 0.9f);

        // Scene 2 only needs a camera here.
        UnityHost.RegisterScene(2, "Wastelands", () => new GameObject("Wastelands Camera").AddComponent<Camera>());
        // Taken before the switch: the new world must start with the same zoom factor, carried in
        // SceneIndependentSettings.
        float zoom = map.CameraZoomFactor;
        world.LoadWorld();
        Finger.Frames(5);
        Assert.Equal(2, UnityEngine.SceneManagement.SceneManager.GetActiveScene().buildIndex);
        Assert.Contains(2, WorldIcon.UnlockedWorlds);
        Assert.Equal(zoom, SceneIndependentSettings.initialCameraZoomFactor);
    }

    [Fact]
    public void AMapObjectMovesToItsPivotWhenItsLevelIsBoughtThenFadesAway()
    {
        MapObject cart = null;
        Launch.Game(() =>
        {
            var first = Quick(1, Vector2.zero);
            var second = Quick(2, new Vector2(60, 0));
            Scenes.Link(first, second);
            cart = Piece<MapObject>("Cart", first.Icon.transform);
            cart.buyAction.trigger = second.Icon;                        // bought when unlocked (it needs no win points)
            cart.buyAction.moveToPivot = new GameObject("Pivot");
            cart.buyAction.moveToPivot.transform.parent = first.Icon.transform;
            // The pivot is 8 units right of level 1's icon; after 30 frames the cart must stand
            // exactly at its world position.
            cart.buyAction.moveToPivot.transform.localPosition = new Vector3(8, 0, 0);
        });
        Win();
        Finger.Frames(30);
        Assert.Equal(cart.buyAction.moveToPivot.transform.position, cart.transform.position);
        Finger.Frames(180);
        // 180 frames later the cart is deactivated.
        Assert.False(cart.gameObject.activeSelf);
    }

    [Fact]
    public void ATapOnTheFullyZoomedOutMapZoomsBackInThere()
    {
        Launch.Game(() => Scenes.Link(Quick(1, Vector2.zero), Quick(2, new Vector2(60, 0))));
        Win();
        var map = LevelSelectionCreator.Instance;
        Launch.Run("key T", "frames 90", "keyup T", "frames 120");             // T: PinchAndZoom's closing fingers
        Assert.True(map.FullyZoomedOut);

        // A short tap, three frames down, on the fully zoomed-out map.
        Launch.Run("touch 640 360", "frames 3", "release", "frames 2");
        Launch.Until("map");
        // Back at MapDrag with zoomLevels[1], the same state as after a win.
        Assert.Equal(LevelSelectionCreator.ZoomLevels.MapDrag, map.currentZoomLevel);
        Assert.Equal(map.zoomLevels[1], map.CameraZoomFactor);

        float x = map.CurrentCameraPosition.x;
        // A drag from x 1100 to 700 moves the camera, so dragging works again after zooming back
        // in.
        Launch.Run("frames 1", "touch 1100 300", "frames 1", "touch 900 300", "frames 1", "touch 700 300", "frames 1", "release", "frames 60");
        Assert.NotEqual(x, map.CurrentCameraPosition.x);
        PurseDot.sharedMaterial = new Material(Shader.Find("Sprites/Default"));        // as the purse dots share them
        PurseDot.dropSharedMaterial = new Material(Shader.Find("Sprites/Default"));
        Launch.Run("touchicon 2", "frames 10", "release");
        Launch.Until("Alive", 900);
        Assert.Equal(2, MainScript.instance.CurrentLevelId);
        // Starting level 2 leaves the drop material fully opaque.
        Assert.Equal(1f, PurseDot.dropSharedMaterial.color.a);
        // These static fields are reset so later tests do not inherit the materials.
        PurseDot.sharedMaterial = PurseDot.dropSharedMaterial = null;
    }

    [Fact]
    public void TheArrowAtTheScreenBorderPointsAtTheUnfinishedLevel()
    {
        Launch.Game(() => Scenes.Link(Quick(1, Vector2.zero), Quick(2, new Vector2(60, 0))));
        Win();
        var pointer = Object.FindObjectOfType<LevelIconPointer>().transform;     // the scene's, on the map
        for (int i = 0; i < 2; i++)                                               // the finger downwards: level 2 falls below the screen
            Launch.Run("frames 1", "touch 640 700", "frames 1", "touch 640 450", "frames 1", "touch 640 200", "frames 1", "touch 640 20", "frames 1", "release", "frames 60");
        Assert.True(pointer.GetComponent<SpriteRenderer>().color.a > 0.9f);
        // The pointer's up vector points at level 2's icon, within one degree.
        Assert.Equal(0, Vector2.Angle(pointer.up, Icon(2).transform.position - pointer.position), 1);
    }
}
