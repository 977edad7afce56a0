// The two scenes of the game, built in code as Unity would load them from the scene files (which are not in
// the project): scene 0 is the loader, scene 1 the game with its singletons, the player, the levels and the map.
// Inspector values are set here as a scene would hold them; art is blank placeholders. Tests reuse this class.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public static class Scenes
{
    // Options read when scene 1 is built (a test may change them before loading the scene).
    public static bool ImmediateTransition = false;     // ImmediateLevelTransition instead of zooming out to the map after a win
    public static Action Content = DefaultContent;      // builds the levels, their map icons and links
    /// <summary>
    /// The global:: prefix is needed because the field Player hides the type of the same name.
    /// </summary>
    public static Player.Controller Control = global::Player.Controller.Touch;     // the player's controlType (--control)

    // Objects of the last built scenes.
    public static LevelLoader Loader;
    public static GameObject Main;
    public static MainScript MainScript;
    public static LevelSelectionCreator Selection;
    public static Camera Camera;
    public static Player Player;
    public static GUIContainer Gui;
    public static GameObject Map;
    public static readonly List<Level> Levels = new List<Level>();

    static GameObject prefabs;
    static Sprite blank;

    public class Level
    {
        public GameObject Root;            // the level template (inactive); MainScript plays a copy of it
        public LevelIcon Icon;
        public Transform StartArea;
        public GateUnlocker Unlocker;
        public GameObject Gate;
        public readonly List<GameObject> Walls = new List<GameObject>();
        public readonly List<GameObject> Enemies = new List<GameObject>();
        public readonly List<GameObject> Collectables = new List<GameObject>();
        public int Id { get { return Root.GetLevelInstanceId(); } }
    }

    public static void Register()
    {
        UnityHost.RegisterScene(0, "Loader", BuildLoader);
        UnityHost.RegisterScene(1, "Game", BuildGame);
    }

    // Scene 0: the loading screen with its progress bar, plus the iCloud and log singletons that outlive it.
    public static void BuildLoader()
    {
        // Cleared so this scene makes a new sprite rather than reusing the one from the previous
        // scene build.
        blank = null;
        var cam = New("Loader Camera", null, new Vector3(0, 0, -10));
        cam.tag = "MainCamera";
        var c = cam.AddComponent<Camera>();
        c.orthographic = true;
        c.orthographicSize = 10;

        var go = New("LevelLoader");
        Loader = Add<LevelLoader>(go);
        Loader.loadingScreen = Art("Loading Screen", go.transform, Vector3.zero, 1).gameObject;
        Loader.progressBar = Art("Progress Bar", go.transform, new Vector3(-6, -7, 0), 1).gameObject;
        Loader.progressOverlay = Art("Progress Overlay", go.transform, new Vector3(0, -7, 0), 1);
        Loader.infoScreen = Art("Info Screen", go.transform, Vector3.zero, 1).gameObject;
        Loader.infoScreen.SetActive(false);
        // Stretches progress so that 0.9 already reads as full: a progress of 0.45 shows as 0.5.
        Loader.progressAdjustment = AnimationCurve.Linear(0, 0, 0.9f, 1);
        Loader.progressBarScale = 20;

        Add<iCloudHandler>(New("iCloudHandler"));
        Add<LogSaver>(New("LogSaver"));
    }

    // Scene 1: singletons first (they run before MainScript, as the project's script execution order says),
    // then the player, the levels and the map, then the object holding MainScript, then what reads MainScript in Awake.
    public static void BuildGame()
    {
        blank = null;
        // Rebuilding scene 1 starts the list fresh; entries from an earlier build would point at
        // destroyed objects.
        Levels.Clear();
        prefabs = New("Prefabs");           // inactive holder: its children act as prefab assets
        // Made inactive before any child is added, so scripts added to prefab children never run
        // Awake in the holder.
        prefabs.SetActive(false);

        var camGo = New("Main Camera", null, new Vector3(0, 0, -10));
        camGo.tag = "MainCamera";
        Camera = camGo.AddComponent<Camera>();
        Camera.orthographic = true;
        Camera.orthographicSize = 10;
        Camera.backgroundColor = Color.black;
        var blackMask = Art("Black Mask", camGo.transform, new Vector3(0, 0, 5), 0);
        blackMask.transform.localScale = new Vector3(40, 24, 1);

        var globals = Add<Globals>(New("Globals"));
        globals.genericPingCurve = Curve();
        globals.genericInterpolationCurve = Curve();
        globals.speedPointMovementCurve = Curve();
        globals.collectableDotMovementCurve = Curve();
        globals.purseDotFadeCurve = Curve();
        globals.iconTouchCurve = Curve();
        globals.iconTouchEndedCurve = Curve();
        globals.tvosMapMovementCurve = Curve();
        globals.TVOSTouchCurve = Curve();
        globals.TVOSTouchCurveUpwards = Curve();

        var audio = New("Audio");
        Add<DarkTonic.MasterAudio.MasterAudio>(audio);
        var audioManager = Add<AudioManager>(audio);
        audioManager.logEvents = false;
        New("sfx_player_ramp_001", audio.transform).AddComponent<AudioSource>();

        var guiGo = New("GUI", camGo.transform, new Vector3(0, 8.5f, 0));      // under the camera: InMenu compares with its local position
        Gui = Add<GUIContainer>(guiGo);
        Gui.isMainGUIContainer = true;
        Gui.offset = new Vector3(0, 3, 0);
        Gui.popupCurve = Curve();
        Gui.blackMask = Art("GUI Black Mask", guiGo.transform, Vector3.zero, 0);
        // With the bar at (0, 8.5) under the camera, this spans x −4.5..4.5 and y 6..11. Play at x
        // 4 with its 0.5 collider reaches exactly 4.5, and the settings row sits at y 6.5.
        guiGo.AddComponent<BoxCollider2D>().size = new Vector2(4.5f, 2.5f);     // InMenu: local position ± size, the bar and the settings row
        Gui.repositionIfOverlappingWithPlayer = true;
        BuildMenu(Gui);

        Add<InstancePoolHandler>(New("InstancePoolHandler"));
        Add<PurseDotCreator>(New("PurseDotCreator"));
        var lines = Add<ConnectionLineCreator>(New("ConnectionLineCreator"));
        lines.connectionLinePrefab = LinePrefab("Connection Line");
        lines.connectionLinePrefabGold = LinePrefab("Connection Line Gold");
        Add<CallbackHandler>(New("CallbackHandler"));
        Add<MapSelection>(New("MapSelection"));
        Add<SpeedPoints>(New("SpeedPoints")).speedPointPrefab = EmissionDotPrefab("Speed Point").gameObject;
        Add<RepellingForces>(New("RepellingForces"));
        Add<Quality>(New("Quality"));
        Add<AdditiveLevelLoader>(New("AdditiveLevelLoader"));
        Add<GameCenter>(New("GameCenter"));

        var flareGo = New("Lens Flare Camera", camGo.transform, Vector3.zero);
        flareGo.AddComponent<Camera>().orthographic = true;
        Add<FlaresAndBloom>(flareGo);
        var ppQuad = New("PP Quad", camGo.transform, new Vector3(0, 0, 10));
        ppQuad.AddComponent<MeshFilter>().mesh = Quad();
        ppQuad.AddComponent<MeshRenderer>().sharedMaterial = Mat("PP Quad", 0);
        var particleGo = New("Particle Camera", camGo.transform, Vector3.zero);
        particleGo.AddComponent<Camera>().orthographic = true;
        var blur = Add<CustomBlur>(particleGo);
        blur.material = Mat("Custom Blur", 0);
        var blurRt = Add<CustomBlurRenderTexture>(particleGo);
        blurRt.material = Mat("Custom Blur RT", 0);
        blurRt.black = Mat("Black", 0);
        blurRt.renderOutputObject = ppQuad;

        // Built before the player, so the VRCamera object already exists when the player is made.
        if (Control == global::Player.Controller.VR) BuildVRView();
        Player = BuildPlayer();

        // Made inactive before Map and the icons are added under it, so their scripts do not wake
        // here.
        var mapHolder = New("Map Holder");      // inactive: the icons wake when LevelSelectionCreator moves the map under its menu
        mapHolder.SetActive(false);
        Map = New("Map", mapHolder.transform);

        Content();

        Main = New("Main");
        // AddComponent on an active object runs Awake at once, so the fields assigned below are in
        // place for Start but not for this Awake.
        MainScript = Add<MainScript>(Main);
        Selection = Add<LevelSelectionCreator>(Main);
        Add<TouchInputHandler>(Main);
        Add<FirstStartMeasures>(Main);
        MainScript.mainCam = Camera;
        MainScript.player = Player;
        MainScript.guiContainer = guiGo;
        MainScript.blackMask = blackMask;
        MainScript.connectionLineSharedMaterial = Mat("Connection Line Shared", 0);
        // The cast gives both branches of the conditional a common type.
        MainScript.levelTransition = ImmediateTransition ? (LevelTransition)Add<ImmediateLevelTransition>(Main) : Add<ZoomOutToMapLevelTransition>(Main);
        MainScript.renderSettings.lensFlareCam = flareGo.GetComponent<Camera>();
        MainScript.renderSettings.ppQuad = ppQuad;
        MainScript.renderSettings.trail = false;
        MainScript.particleCamera = blur;
        MainScript.developerSettings.enabled = false;
        MainScript.developerSettings.deleteSaves = false;
        MainScript.sendAnonymousData = false;
        MainScript.showTutorialLines = global::MainScript.TutorialLines.ShowInFirstLevel;
        MainScript.black = Blank;

        Selection.menuType = LevelSelectionCreator.MenuType.Map;
        Selection.map = Map;
        Selection.connectionLineMaterial = Mat("Connection Line", 0);
        Selection.zoomLevels = new List<float> { 0, 0.3f, 1 };
        Selection.zoomMusicFadeCurve = Curve();
        Selection.levelSelection.zoomCurve = Curve();
        Selection.levelSelection.levelIconFinished = IconPrefab("Level Icon Finished", false);
        Selection.levelSelection.levelIconUnfinished = IconPrefab("Level Icon Unfinished", true);
        Selection.levelSelection.levelIconFinishedGold = IconPrefab("Level Icon Finished Gold", false);
        Selection.levelSelection.levelIconUnfinishedGold = IconPrefab("Level Icon Unfinished Gold", true);
        // Standard mode's icon for each level: a LevelIcon with no level yet (tag MapLevel: AdaptMap skips it); its touch
        // collider is smaller than half the grid spacing, so that a tap hits one icon of the grid.
        Selection.levelSelection.levelIcon = IconParts(Prefab("Level Icon")).gameObject;
        Selection.levelSelection.levelIcon.GetComponent<LevelIcon>().touchCollider.GetComponent<CircleCollider2D>().radius = 2;
        Selection.winPointSettings.prefab = IconPrefab("Map Win Point", false);
        Selection.winPointSettings.outline = IconPrefab("Map Win Point Outline", false);
        // The picture of the whole world shown while the map is fully zoomed out.
        Add<LoadRenderTextureForFullyZoomedOutVersion>(New("LoadRenderTextureForFullyZoomedOutVersion"));

        var shotGo = New("Screenshot Camera", camGo.transform, Vector3.zero);
        shotGo.AddComponent<Camera>().orthographic = true;
        var shot = Add<ScreenshotCamera>(shotGo);
        shot.mask = Art("Screenshot Mask", shotGo.transform, new Vector3(0, 0, 5), 1).gameObject;
        shot.mask.SetActive(false);

        BuildMapAndSoundObjects(camGo);
    }

    // What the map, menu and sound scripts look for in the scene; after Main, as they read MainScript when they wake.
    static void BuildMapAndSoundObjects(GameObject camGo)
    {
        Add<PinchAndZoom>(Main);
        Add<Tutorial>(Player.gameObject);
        Add<LevelIconPointer>(Art("Level Icon Pointer", null, Vector3.zero, 0).gameObject);      // moves itself under the map's menu
        Add<FullZoomOutHighlight>(Art("Full Zoom Out Highlight", null, Vector3.zero, 0).gameObject);
        var fixedAssets = New("Fixed Menu Assets", camGo.transform, new Vector3(0, 0, 10));
        Add<FixedMenuAssets>(fixedAssets);
        Art("Fixed Menu Asset", fixedAssets.transform, Vector3.zero, 0);

        // GameObject.Find sees only active objects; the Purse icon made in BuildMenu must exist
        // and be active at this point.
        var score = New("Score", GameObject.Find("Purse").transform, new Vector3(0, -0.8f, 0));
        score.AddComponent<TextMesh>();
        Add<DisplayScoreNumber>(score);

        var credits = Add<Credits>(New("Credits"));
        credits.creditsPrefab = Prefab("Credits Screen");
        Art(credits.creditsPrefab, 1);

        var goldDot = Prefab("Map Gold Dot");
        Art(goldDot, 1);
        // Assigned only now, because the gold dot prefab is made in this step, after Content built
        // the icons; levels without an icon are skipped.
        foreach (var l in Levels)
            if (l.Icon) l.Icon.mapGoldDotPrefab = goldDot;
        // The standard-mode template icon needs the prefab as well, since it is not in Levels.
        Selection.levelSelection.levelIcon.GetComponent<LevelIcon>().mapGoldDotPrefab = goldDot;

        var windmill = New("Windmill", Map.transform, new Vector2(30, -15));      // a map object that spins now and then
        Art(windmill, 1);
        var spin = Add<Spin>(windmill);
        spin.scaleCurve = AnimationCurve.Linear(0, 1, 1, 1);
        spin.spinSpeedCurve = Curve();
        Add<MapObject>(windmill);

        var listener = New("AudioListener", camGo.transform);
        listener.AddComponent<AudioLowPassFilter>();
        Add<FilterDependingOnPlayerSpeed>(listener);
    }

    static Player BuildPlayer()
    {
        var go = New("Player");
        go.tag = "Player";
        go.layer = 2;                       // Ignore Raycast: the dot's own casts do not hit its collider
        Art(go, 1);
        go.AddComponent<CircleCollider2D>().radius = 0.5f;
        go.AddComponent<Rigidbody2D>();
        var p = Add<Player>(go);
        p.controlType = Control;
        p.actionCircle = Art("Action Circle", go.transform, Vector3.zero, 1).gameObject;
        p.actionCircleInactive = Art("Action Circle Inactive", go.transform, Vector3.zero, 1).gameObject;
        p.actionCircleInactiveInnerEffect = Art("Action Circle Inner Effect", go.transform, Vector3.zero, 1).gameObject;
        p.trail = New("Trail", go.transform);
        p.deathColorCurve = AnimationCurve.Linear(0, 1, 1, 0);
        p.pingCurve = Curve();
        p.transparencyCurve = Curve();
        p.dotAttractionCurve = Curve();
        return p;
    }

    // The VR headset's view: its centre eye (named "VRCamera", as PlayerVRController looks for it) facing the quad that
    // shows the game's picture (layer 14, which its gaze ray hits), away from the 2D world.
    static void BuildVRView()
    {
        New("VRCamera", null, new Vector3(200, 0, -5));
        var quad = New("VR Quad", null, new Vector3(200, 0, 0));
        quad.layer = 14;
        // 1.92 by 1.08 is a 16:9 picture.
        quad.transform.localScale = new Vector3(1.92f, 1.08f, 1);
        quad.AddComponent<MeshCollider>().sharedMesh = Quad();
    }

    // The levels of a fresh game: 001 and 002, then the levels that open the menu's icons, each linked to the next.
    public static void DefaultContent()
    {
        var first = AddLevel(1, "First Steps", new Vector2(-13, -6), new Vector2(0, 0));
        AddWall(first, new Vector2(-8, -4), new Vector2(1, 6));
        AddEnemy(first, new Vector2(4, 2), 1.2f);
        AddCollectable(first, new Vector2(-13, 4));
        AddCollectable(first, new Vector2(-3, 6));
        AddCollectable(first, new Vector2(3, -6));
        // Every default level asks for all of its collectables: 3 of 3 here.
        AddGate(first, new Vector2(13, 0), 3);

        var second = AddLevel(2, "Second Step", new Vector2(-12, 0), new Vector2(60, 20));
        AddWall(second, new Vector2(0, 2), new Vector2(1, 10));
        AddEnemy(second, new Vector2(5, -5), 1.2f);
        AddCollectable(second, new Vector2(-8, 6));
        AddCollectable(second, new Vector2(-8, -6));
        AddCollectable(second, new Vector2(6, 6));
        AddGate(second, new Vector2(12, 5), 3);

        Link(first, second);

        // Each win unlocks the next: 882 shows the home icon, 883 the gear and its settings, 839 allows the full
        // zoom-out; 1092 (GameCenter.FINAL_LEVEL_ID) is the final level, whose win shows the credits.
        var home = AddLevel(882, "Way Home", new Vector2(-13, 0), new Vector2(120, 0));
        AddWall(home, new Vector2(-4, 2), new Vector2(1, 8));
        AddEnemy(home, new Vector2(6, 3), 1.2f);
        AddCollectable(home, new Vector2(-9, 6));
        AddCollectable(home, new Vector2(0, -6));
        AddGate(home, new Vector2(12, -4), 2);

        var gear = AddLevel(883, "Settings", new Vector2(-13, 5), new Vector2(180, 20));
        AddEnemy(gear, new Vector2(-3, -1), 1.2f);
        AddCollectable(gear, new Vector2(-2, 5));
        AddCollectable(gear, new Vector2(5, -5));
        AddGate(gear, new Vector2(13, 4), 2);

        var far = AddLevel(839, "Far View", new Vector2(-13, -6), new Vector2(240, 0));
        AddWall(far, new Vector2(0, 0), new Vector2(12, 1));
        AddCollectable(far, new Vector2(-6, 4));
        AddCollectable(far, new Vector2(8, 4));
        AddGate(far, new Vector2(13, -5), 2);

        var last = AddLevel(GameCenter.FINAL_LEVEL_ID, "The End", new Vector2(-13, -4), new Vector2(300, 20));
        AddEnemy(last, new Vector2(0, 0), 1.5f);
        AddCollectable(last, new Vector2(-6, 5));
        AddCollectable(last, new Vector2(6, 5));
        AddCollectable(last, new Vector2(6, -5));
        AddGate(last, new Vector2(13, 0), 3);
        last.Icon.isFinalLevel = true;
        last.Icon.finalLevelEffectPrefab = Prefab("Final Level Effect");

        Link(second, home);
        Link(home, gear);
        Link(gear, far);
        Link(far, last);
    }

    // A level template named "NNN__title" (tag Level, LevelAttributes, inactive as MainScript expects) with its start
    // area and its icon on the map.
    public static Level AddLevel(int number, string title, Vector2 startArea, Vector2 mapPosition)
    {
        var l = new Level();
        // The number is padded to three digits: 1 gives "001__First Steps", while 1092 stays
        // "1092".
        l.Root = New(number.ToString("000") + "__" + title);
        l.Root.tag = "Level";
        // LevelAttributes is added while the root is still active, so its Awake runs now.
        // Everything added after the next line stays asleep in the template until a copy is
        // activated.
        Add<LevelAttributes>(l.Root);
        l.Root.SetActive(false);
        var start = New("StartArea", l.Root.transform, startArea);
        start.tag = "StartArea";
        l.StartArea = start.transform;
        l.Icon = AddIcon(l, mapPosition);
        Levels.Add(l);
        return l;
    }

    public static GameObject AddWall(Level l, Vector2 center, Vector2 size)
    {
        // Names count from 1 within each level: the second wall of a level is "Wall 2".
        var go = New("Wall " + (l.Walls.Count + 1), l.Root.transform, center);
        go.layer = Layer.Get(Layers.Obstacle);
        Art(go, 1).transform.localScale = new Vector3(size.x, size.y, 1);
        // A unit box scaled with the transform, so the collider always covers the drawn wall.
        go.AddComponent<BoxCollider2D>().size = Vector2.one;
        Add<Wall>(go);
        l.Walls.Add(go);
        return go;
    }

    // A round rotating enemy (its collider is a trigger, so touching it is enough to die).
    public static GameObject AddEnemy(Level l, Vector2 position, float radius, float speed = 5)
    {
        var go = New("Enemy " + (l.Enemies.Count + 1), l.Root.transform, position);
        // Enemy radius 1.2 gives a scale of 2.4; the collider's 0.5 radius times that scale is 1.2
        // world units, matching the sprite's edge.
        Art(go, 1, 0.5f).transform.localScale = new Vector3(2 * radius, 2 * radius, 1);
        var col = go.AddComponent<CircleCollider2D>();
        col.radius = 0.5f;
        col.isTrigger = true;
        Add<SpawnBehaviour>(go).activeOnStart = SpawnBehaviour.activeStates.OnStart;
        Add<RotatingEnemy>(go).speed = speed;
        l.Enemies.Add(go);
        return go;
    }

    // Collectables are named Collectable1..8: the digit is their id.
    public static GameObject AddCollectable(Level l, Vector2 position)
    {
        var go = New("Collectable" + (l.Collectables.Count + 1), l.Root.transform, position);
        go.tag = "Collectable";
        Art(go, 1);
        var col = go.AddComponent<CircleCollider2D>();
        col.radius = 0.6f;
        col.isTrigger = true;
        var c = Add<Collectable>(go);
        c.fadeCurveOnPickup = AnimationCurve.Linear(0, 1, 1, 0);
        c.sizeChangeOnPickup = AnimationCurve.Linear(0, 1, 1, 0);
        c.specularColorOnPickup = Curve();
        l.Collectables.Add(go);
        return go;
    }

    // The gate (spawned when its GateUnlocker's condition is met) with its door, the two obstacles beside it and
    // the effect prefabs it instantiates; plus the GateUnlocker asking for the given number of collectables.
    public static GameObject AddGate(Level l, Vector2 position, int collectablesNeeded)
    {
        var unlocker = Add<GateUnlocker>(New("GateUnlocker", l.Root.transform));
        unlocker.collectablesNeededToUnlockGate = collectablesNeeded;
        unlocker.dotsNeededToUnlockGate = 9;
        l.Unlocker = unlocker;

        var go = New("Gate", l.Root.transform, position);
        Art(go, 1, 0.5f);
        var gate = Add<Gate>(go);
        Add<SpawnBehaviour>(go).activeOnStart = SpawnBehaviour.activeStates.WhenSpawned;

        var door = New("door collider", go.transform);
        // Zero width on x until the gate opens.
        door.transform.localScale = new Vector3(0, gate.doorGlowWidth, 1);     // closed until the gate opens
        door.layer = Layer.Get(Layers.Portal);
        Art(door, 1).sharedMaterial.SetFloat("_Strength", 0);
        var box = door.AddComponent<BoxCollider2D>();
        box.size = new Vector2(1f / gate.doorHorizontalScale, 0.5f);
        box.isTrigger = true;
        Add<OnTriggerStayRemoteCallback>(door);
        gate.door = door;
        gate.leftObstacle = GateObstacle("Left Obstacle", go.transform, gate.obstacleWidth);
        gate.rightObstacle = GateObstacle("Right Obstacle", go.transform, gate.obstacleWidth);
        gate.leftObstacleBlackCircle = Art("Left Black Circle", gate.leftObstacle.transform, Vector3.zero, 1).gameObject;
        gate.rightObstacleBlackCircle = Art("Right Black Circle", gate.rightObstacle.transform, Vector3.zero, 1).gameObject;

        gate.gateEffectPrefab = Prefab("Gate Effect");
        gate.gateLensFlaresMaskPrefab = Prefab("Gate Lens Flares Mask");
        Art(gate.gateLensFlaresMaskPrefab, 1);
        gate.colorReplacementMaterial = Mat("Color Replacement", 0);
        gate.colorReplacementMaterial.SetColor("_GlowColor", Color.white);
        gate.flashAnimationCurve = Curve();
        gate.glowCurve = Curve();
        gate.movementAnimationCurve = Curve();
        var winPoint = Prefab("Win Point");
        Art(winPoint, 1);
        Add<WinPoint>(winPoint).popupCurve = Curve();
        gate.winPointSettings.prefab = winPoint;
        gate.emissionDot = EmissionDotPrefab("Gate Emission Dot");
        gate.emissionCollectable = EmissionDotPrefab("Gate Emission Collectable");
        l.Gate = go;
        return go;
    }

    static GameObject GateObstacle(string name, Transform gate, float radius)
    {
        var go = New(name, gate);
        Art(go, 1, 0.5f).transform.localScale = new Vector3(2 * radius, 2 * radius, 1);
        go.AddComponent<CircleCollider2D>().radius = 0.5f;
        return go;
    }

    static GateEmissionDot EmissionDotPrefab(string name)
    {
        var go = Prefab(name);
        Art(go, 1);
        var dot = Add<GateEmissionDot>(go);
        dot.flightCurve = Curve();
        return dot;
    }

    // The level's icon on the map (tag MapLevel): a sprite, a collider, the touch collider on layer 5 that
    // MapSelection looks for, and the VR progress child its Awake switches off.
    public static LevelIcon AddIcon(Level l, Vector2 mapPosition)
    {
        var icon = IconParts(New(l.Root.name, Map.transform, mapPosition));
        icon.referencedLevel = l.Root;
        icon.levelInstanceId = l.Root.GetLevelInstanceId();
        return icon;
    }

    static LevelIcon IconParts(GameObject go)
    {
        go.tag = "MapLevel";
        Art(go, 1);
        go.AddComponent<CircleCollider2D>().radius = 4;
        var icon = Add<LevelIcon>(go);
        icon.world = Worlds.TimeLabyrinth;
        icon.levelPreviewSettings.displayType = LevelIcon.LevelPreviewSettings.DisplayType.Sprite;
        icon.levelPreviewMat = Mat("Level Preview", 0);
        icon.colorLerpCurve = Curve();
        icon.levelIconFullPoints = Mat("Level Icon Full Points", 0);
        icon.iconUnlockedEffect = Prefab("Icon Unlocked Effect");
        icon.levelClickEffect = Prefab("Level Click Effect");
        var touch = New("Touch Collider", go.transform);
        touch.layer = 5;
        touch.AddComponent<CircleCollider2D>().radius = 6;
        icon.touchCollider = touch;
        icon.vrTouchProgressionIcon = New("VR Touch Progression", go.transform);
        icon.vrTouchProgressionIcon.AddComponent<MeshRenderer>().sharedMaterial = Mat("VR Progress", 0);
        return icon;
    }

    // Winning `from` unlocks `to` on the map.
    public static void Link(Level from, Level to)
    {
        // Relies on unlockLevels being a list, which Add provides where the script leaves it null.
        from.Icon.unlockLevels.Add(to.Icon);
    }

    // ---- runtime helpers for the program and the tests ----

    public static Level LevelByNumber(int number)
    {
        // Returns null when no level has that id.
        return Levels.Find(l => l.Id == number);
    }

    // An object of the level being played (the running copy), by name.
    public static GameObject InCurrentLevel(string name)
    {
        // global:: reaches the type, because this class's field MainScript hides the type of the
        // same name.
        var copy = global::MainScript.instance ? global::MainScript.instance.CurrentLevelObject : null;
        if (!copy) return null;
        // Includes the copy's root itself but only active objects; with duplicate names the first
        // in hierarchy order wins.
        foreach (var t in copy.GetComponentsInChildren<Transform>())
            if (t.name == name) return t.gameObject;
        return null;
    }

    public static Vector2 ScreenPoint(Vector3 world)
    {
        // Camera.main is the camera tagged MainCamera, which both scenes set. The conversion to
        // Vector2 drops the depth.
        return global::UnityEngine.Camera.main.WorldToScreenPoint(world);
    }

    // ---- building blocks ----

    static GameObject New(string name, Transform parent = null, Vector3 localPosition = default(Vector3))
    {
        var go = new GameObject(name);
        if (parent) go.transform.parent = parent;
        // Set after parenting, so the position is relative to the parent. Assigning the parent
        // afterwards would keep the world position and change the local one.
        go.transform.localPosition = localPosition;
        return go;
    }

    // An active object under the inactive prefab holder: Instantiate copies it as an active object.
    static GameObject Prefab(string name)
    {
        return New(name, prefabs.transform);
    }

    static GameObject LinePrefab(string name)
    {
        var go = Prefab(name);
        go.AddComponent<MeshFilter>().mesh = Quad();
        go.AddComponent<MeshRenderer>().sharedMaterial = Mat(name, 0);
        var line = Add<ConnectionLine>(go);
        line.interpolationMaterial = Mat(name + " Interpolation", 0);
        return go;
    }

    // The menu bar's icons (IconHandler + MenuIcon, layer 5; "Play" named as TVOSMenu looks for it), the gear's settings
    // sub-menu below it, and the pause icon of offset steering in the corner (named "pause", as PlayerTouchController
    // looks for it). On tvOS the bar also holds TVOSMenu, which steps through the bar's icons.
    static void BuildMenu(GUIContainer bar)
    {
        Icon<RestartIcon>("Restart", bar.transform, new Vector3(-2.4f, 0, 0), GUIType.Game, bar).GetComponent<IconHandler>().key = KeyCode.R;
        Icon<HomeIcon>("Home", bar.transform, new Vector3(-0.8f, 0, 0), GUIType.Both, bar);
        var gear = Icon<GearIcon>("Gear", bar.transform, new Vector3(0.8f, 0, 0), GUIType.Both, bar);
        Icon<PurseIcon>("Purse", bar.transform, new Vector3(2.4f, 0, 0), GUIType.LevelSelection, bar);
        Icon<PlayIcon>("Play", bar.transform, new Vector3(4f, 0, 0), GUIType.Both, bar);
        if (Application.platform == RuntimePlatform.tvOS)
        {
            var menu = Add<TVOSMenu>(bar.gameObject);
            // Child order is creation order, so the menu steps through Restart, Home, Gear, Purse,
            // Play. Only children with a MenuIcon are taken.
            foreach (Transform icon in bar.transform)
                if (icon.GetComponent<MenuIcon>()) menu.icons.Add(icon.GetComponent<IconHandler>());
            // Found by name, so the icon above must keep the name "Home".
            menu.homeIcon = bar.transform.Find("Home").GetComponent<IconHandler>();
        }

        var subGo = New("Settings", bar.transform, new Vector3(0, -2, 0));
        var sub = Add<GUIContainer>(subGo);
        sub.isSubMenu = true;
        sub.allowExternalActivation = true;
        sub.offset = new Vector3(0, 2, 0);
        sub.popupCurve = Curve();
        sub.blackMask = Art("Settings Black Mask", subGo.transform, Vector3.zero, 0);
        bar.subMenu = gear.subMenu = sub;
        var sound = Icon<SoundIcon>("Sound", subGo.transform, new Vector3(-3.2f, 0, 0), GUIType.Both, sub);
        sound.soundIconOn = IconSprite("Sound On");
        sound.soundIconOff = IconSprite("Sound Off");
        var vibration = Icon<VibrationIcon>("Vibration", subGo.transform, new Vector3(-1.6f, 0, 0), GUIType.Both, sub);
        vibration.vibrationOff = IconSprite("Vibration Off");
        vibration.vibrationLow = IconSprite("Vibration Low");
        vibration.vibrationHigh = IconSprite("Vibration High");
        var offset = Icon<OffsetIcon>("Offset", subGo.transform, Vector3.zero, GUIType.Game, sub);
        offset.iconOn = IconSprite("Offset On");
        offset.iconOff = IconSprite("Offset Off");
        Icon<GameCenterButton>("Game Center", subGo.transform, new Vector3(1.6f, 0, 0), GUIType.Both, sub);
        Icon<LeaderboardsButton>("Leaderboards", subGo.transform, new Vector3(3.2f, 0, 0), GUIType.Both, sub);

        // Parentless, so (16.5, 8.5) is a world position; with no container it is not shown with
        // either menu.
        Icon<OffsetPauseIcon>("pause", null, new Vector3(16.5f, 8.5f, 0), GUIType.Game, null).GetComponent<IconHandler>().showWhileInOffsetMode = true;
    }

    // A menu icon: sprite, collider, IconHandler (shown by its GUIContainer) and its MenuIcon script.
    public static T Icon<T>(string name, Transform parent, Vector3 localPosition, GUIType type, GUIContainer container) where T : MenuIcon
    {
        var go = New(name, parent, localPosition);
        go.layer = 5;
        // Drawn fully transparent at first, like the black masks.
        Art(go, 0);
        go.AddComponent<CircleCollider2D>().radius = 0.5f;
        var handler = Add<IconHandler>(go);
        handler.guiType = type;
        handler.guiContainer = container;
        handler.settings.animCurve = Curve();
        handler.pingCurve = Curve();
        return Add<T>(go);
    }

    static Sprite IconSprite(string name)
    {
        // A separate sprite for each name, unlike the shared Blank, so an icon's states are
        // distinct objects.
        var sprite = UnityEngine.Sprite.Create(new Texture2D(4, 4, TextureFormat.ARGB32, false), new Rect(0, 0, 4, 4), new Vector2(0.5f, 0.5f), 4);
        sprite.name = name;
        return sprite;
    }

    static GameObject IconPrefab(string name, bool animated)
    {
        var go = Prefab(name);
        Art(go, 1, 1);
        Add<ParentTransparencyAdopter>(go);
        if (animated) Add<IconAnimation>(go);
        return go;
    }

    static SpriteRenderer Art(string name, Transform parent, Vector3 localPosition, float alpha)
    {
        return Art(New(name, parent, localPosition), alpha);
    }

    static SpriteRenderer Art(GameObject go, float alpha, float glow = -1)
    {
        var sr = go.AddComponent<SpriteRenderer>();
        sr.sprite = Blank;
        // Every call makes its own material, so setting a value on this renderer's sharedMaterial
        // (as the gate door and colour replacement do) changes only that object.
        sr.sharedMaterial = Mat(go.name, glow);
        sr.color = new Color(1, 1, 1, alpha);
        return sr;
    }

    static Sprite Blank
    {
        get
        {
            if (!blank)
            {
                var tex = new Texture2D(4, 4, TextureFormat.ARGB32, false);
                // A 4x4 texture at 4 pixels per unit with a centred pivot gives a 1x1-unit sprite.
                // A transform's scale is therefore the object's size in world units: wall size (1,
                // 6) draws 1 by 6 units.
                blank = UnityEngine.Sprite.Create(tex, new Rect(0, 0, 4, 4), new Vector2(0.5f, 0.5f), 4);
            }
            return blank;
        }
    }

    // A blank material; glow >= 0 gives it the _GlowStrength property the glowing scripts read.
    static Material Mat(string name, float glow)
    {
        var m = new Material(Shader.Find("Sprites/Default"));
        m.name = name;
        m.color = Color.white;
        // The default glow of -1 leaves the property out; 0 still adds it, set to zero.
        if (glow >= 0) m.SetFloat("_GlowStrength", glow);
        return m;
    }

    static Mesh Quad()
    {
        var mesh = new Mesh();
        mesh.name = "Quad";
        mesh.vertices = new[] { new Vector3(-0.5f, -0.5f, 0), new Vector3(0.5f, -0.5f, 0), new Vector3(-0.5f, 0.5f, 0), new Vector3(0.5f, 0.5f, 0) };
        mesh.uv = new[] { new Vector2(0, 0), new Vector2(1, 0), new Vector2(0, 1), new Vector2(1, 1) };
        // Both triangles wind clockwise as seen from the cameras at negative z, which Unity draws
        // as front faces.
        mesh.triangles = new[] { 0, 2, 1, 2, 3, 1 };
        return mesh;
    }

    static AnimationCurve Curve()
    {
        // Unlike the empty curve Add leaves, this one has keys, so Evaluate(t) returns t: 0.25
        // gives 0.25.
        return AnimationCurve.Linear(0, 0, 1, 1);
    }

    // AddComponent plus what Unity's serializer gives a script in a scene: empty strings, arrays and lists, empty
    // curves and an instance of every [Serializable] class field, where the script's own initialiser left null.
    public static T Add<T>(GameObject go) where T : Component
    {
        var c = go.AddComponent<T>();
        SerializedDefaults(c, 0);
        return c;
    }

    /// <summary>
    /// Walks from the script's own type up through its base types; DeclaredOnly makes each level
    /// list only its own fields, so none is handled twice. The walk stops at MonoBehaviour, which
    /// leaves Unity's own fields untouched.
    /// </summary>
    static void SerializedDefaults(object o, int depth)
    {
        const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        for (var t = o.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
        {
            foreach (var f in t.GetFields(flags))
            {
                // Boxed value types are never null, so struct and number fields are always skipped
                // here. Readonly and [NonSerialized] fields are skipped too, as is any field the
                // script's initialiser already set, which keeps its value.
                if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false) || f.GetValue(o) != null) continue;
                // Private fields count only with [SerializeField], the same rule the serializer
                // applies.
                if (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
                var ft = f.FieldType;
                object v = null;
                if (ft == typeof(string)) v = "";
                else if (ft.IsArray) v = Array.CreateInstance(ft.GetElementType(), 0);
                else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) v = Activator.CreateInstance(ft);
                else if (ft == typeof(AnimationCurve)) v = new AnimationCurve();
                else if (ft.IsClass && !ft.IsAbstract && !ft.IsGenericType && ft.IsDefined(typeof(SerializableAttribute), false) && depth < 5
                    && !typeof(UnityEngine.Object).IsAssignableFrom(ft) && !typeof(Delegate).IsAssignableFrom(ft)
                    && ft.GetConstructor(Type.EmptyTypes) != null)
                {
                    v = Activator.CreateInstance(ft);
                    SerializedDefaults(v, depth + 1);
                }
                if (v != null) f.SetValue(o, v);
            }
        }
    }
}
