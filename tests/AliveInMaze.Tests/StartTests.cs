// The jobs of issue 6, each from the start (example/): launch, hold to run time, move, collect, die, win, relaunch.
// Level 001 (Scenes.DefaultContent): start (-13,-6), wall x=-8 from y=-7 to -1, collectables (-13,4) (-3,6) (3,-6),
// enemy (4,2), gate (13,0) asking for 3 collectables.
using System.IO;
using System.Linq;
using System.Xml.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Each test drives the game through text commands. Launch.Game loads level 001, Hold starts the
/// game, and WinLevelOne chains Hold, CollectAll and the move into the gate, so later helpers
/// assume the earlier ones have run.
/// </summary>
public class StartTests
{
    /// <summary>
    /// Both accessors read the singletons at each call, so after a respawn, a level change or a
    /// relaunch they reach the current instances rather than ones captured earlier.
    /// </summary>
    static MainScript Main { get { return MainScript.instance; } }
    static Vector3 Dot { get { return Player.instance.transform.position; } }

    static void Run(params object[] words)
    {
        // Each word is formatted with the invariant culture, so a number keeps a decimal point on
        // any machine. Run("move", -12, 0, 20) becomes the single command "move -12 0 20".
        Launch.Run(string.Join(" ", words.Select(w => string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}", w))));
    }

    // Finger on the dot, held until the player is born and time runs.
    static void Hold()
    {
        Run("touchdot");
        Run("frames", 75);
    }

    // From the start area around the wall through the three collectables (the gate then spawns and opens).
    static void CollectAll()
    {
        // The dot starts at (-13,-6) west of the wall at x=-8, which reaches up to y=-1. Going
        // north to (-12,0) first keeps the dot on the west side and above the wall's end before it
        // turns east; the order of these moves matters.
        Run("move", -12, 0, 20);
        Run("move", -13, 4, 20);
        Run("move", -3, 6, 30);
        Run("move", 3, -6, 40);
        // These frames let the third collect finish, along with the gate's spawn that follows it,
        // before a caller moves on.
        Run("frames", 60);
    }

    // Holds, collects and enters the open gate; returns the stars WinPoint.Calculate gives at that moment.
    static int WinLevelOne()
    {
        Hold();
        CollectAll();
        Run("move", 13, 0, 40);
        // The stars are read as soon as the state is "Winning", before the game leaves the level.
        Launch.Until("Winning", 30);
        return WinPoint.Calculate();
    }

    // The entry of LEVEL in levels.xml on disk: (stars, deaths).
    static (int stars, int deaths) Entry(int level)
    {
        // Single fails the test when the level has no entry or has more than one. The attribute is
        // compared as a string, so level 1 matches level="1".
        var e = Saved().Descendants("SaveEntry").Single(x => (string)x.Attribute("level") == level.ToString());
        // The explicit XElement casts to int throw when either element is missing from the entry.
        return ((int)e.Element("winPoints"), (int)e.Element("numberOfDeaths"));
    }

    static XDocument Saved()
    {
        // Asserting first makes a missing save file fail with a clear assertion instead of a load
        // exception.
        Assert.True(File.Exists(SaveAndLoad.levelPath));
        return XDocument.Load(SaveAndLoad.levelPath);
    }

    [Fact]
    public void LaunchReachesLevelOneAlive()
    {
        // Launch.Game returns the data directory, which is used below to check that the save path
        // resolves to levels.xml inside it.
        var data = Launch.Game();
        Assert.Equal(GameState.Alive, Main.GameState);
        Assert.Equal(1, Main.CurrentLevelId);
        Assert.Equal("First Steps", Main.CurrentLevelName);
        Assert.True(Main.CurrentLevelObject.activeInHierarchy);
        // The keys are sorted because dictionary order is not guaranteed. The final level's id is
        // taken from GameCenter rather than written as a literal.
        Assert.Equal(new[] { 1, 2, 839, 882, 883, GameCenter.FINAL_LEVEL_ID }, LevelSelectionCreator.Instance.levelIcons.Keys.OrderBy(k => k));
        Assert.Equal(Path.Combine(Path.GetFullPath(data), "levels.xml"), SaveAndLoad.levelPath);
        Assert.Equal(new Vector3(-13, -6, 0), Dot);
        // Until the dot is held, game time stands still at speed 0.
        Assert.Equal(0, Main.GameSpeedNormalized);
    }

    [Fact]
    public void HoldingTheDotRunsTimeAndReleasePauses()
    {
        Launch.Game();
        Assert.False(Player.instance.born);
        Hold();
        Assert.True(Player.instance.born);
        // The last argument is the precision, so 0.995 to 1.005 passes while the speed is still
        // settling.
        Assert.Equal(1, Main.GameSpeedNormalized, 2);
        Assert.False(Main.blackMask.enabled);
        Run("release");
        Run("frames", 150);
        Assert.Equal(0, Main.GameSpeedNormalized, 2);
        Assert.True(Main.blackMask.enabled);
        Hold();                                                     // a touch the system cancels lets go of the dot too
        // The finger helper is reset, and one frame gets a single Canceled touch at the finger's
        // position. The 150 frames after it allow the same slowdown to 0 that the release was
        // given above.
        Finger.Reset();
        UnityHost.SetTouches(new Touch { fingerId = 0, position = Finger.Position, phase = TouchPhase.Canceled });
        UnityHost.Step(1);
        Run("frames", 150);
        Assert.Equal(0, Main.GameSpeedNormalized, 2);
    }

    [Fact]
    public void DragMovesTheDotAndTheWallHoldsItBack()
    {
        Launch.Game();
        Hold();
        Run("move", -10, -5, 15);
        Run("frames", 30);
        // Allows 0.3 units of slack for where the dot stops after following the finger.
        Assert.True(Vector2.Distance(Dot, new Vector2(-10, -5)) < 0.3f, "dot at " + Dot);
        Run("move", -3, -4, 20);        // the wall (x -8.5 .. -7.5) lies between dot and finger
        Run("frames", 40);
        // The window from -9.6 to -8.4 accepts a dot that stopped at the wall's west face (x
        // -8.5). It fails a dot that crossed the wall and one that never moved toward it.
        Assert.True(Dot.x < -8.4f, "dot passed the wall: " + Dot);
        Assert.True(Dot.x > -9.6f, "dot did not follow the finger up to the wall: " + Dot);
    }

    [Fact]
    public void CollectingOpensTheGateAfterTheNumberAsked()
    {
        Launch.Game();
        // The gate is captured before play so that its spawn status and door can be checked after
        // each batch of collects.
        var gate = Gate.currentInstance;
        Hold();
        // These three moves reach only (-13,4) and (-3,6); the third collectable at (3,-6) is left
        // for the second half of the test.
        Run("move", -12, 0, 20);
        Run("move", -13, 4, 20);
        Run("move", -3, 6, 30);
        Run("frames", 60);
        Assert.Equal(2, Player.instance.collectedCollectables.Count);
        Assert.Null(Scenes.InCurrentLevel("Collectable1"));          // DoDestruct ran to its end
        // With two of the three asked collectables, the gate is not active yet and its door still
        // has zero width.
        Assert.NotEqual(SpawnBehaviour.Spawned.Active, gate.GetComponent<SpawnBehaviour>().SpawnStatus);
        Assert.Equal(0, gate.door.transform.localScale.x);

        Run("move", 3, -6, 40);
        Run("frames", 60);
        // The count is checked against the unlocker's own requirement (3 in level 001) instead of
        // a literal, so it follows the level data.
        Assert.Equal(Scenes.InCurrentLevel("GateUnlocker").GetComponent<GateUnlocker>().collectablesNeededToUnlockGate, Player.instance.collectedCollectables.Count);
        Assert.Null(Scenes.InCurrentLevel("Collectable3"));
        Assert.Equal(SpawnBehaviour.Spawned.Active, gate.GetComponent<SpawnBehaviour>().SpawnStatus);
        Assert.True(gate.enabled);
        Assert.True(gate.door.transform.localScale.x > 0, "door closed");
    }

    [Fact]
    public void TouchingTheEnemyKillsCountsTheDeathAndRespawns()
    {
        Launch.Game();
        Hold();
        Run("move", 4, 2, 60);
        // After only 5 frames the death is still running, which is why the state is Dying and not
        // yet Alive again.
        Run("frames", 5);
        Assert.Equal(GameState.Dying, Main.GameState);
        Run("release");
        Launch.Until("Alive");
        Assert.Equal(1, Entry(1).deaths);
        // The death is saved even without a win; the entry's winPoints stays at -1.
        Assert.Equal(-1, Entry(1).stars);
        Assert.Equal(1, Main.CurrentLevelId);
        // The respawn puts the dot back at the level's start, makes it unborn and clears its
        // collectables, so the game waits for a new hold.
        Assert.Equal(new Vector3(-13, -6, 0), Dot);
        Assert.False(Player.instance.born);
        Assert.Empty(Player.instance.collectedCollectables);
    }

    [Fact]
    public void ReachingTheOpenGateWinsAndUnlocksLevelTwo()
    {
        Launch.Game();
        int stars = WinLevelOne();
        // The saved stars must equal what WinPoint.Calculate gave at the moment of the win.
        Assert.Equal(stars, Entry(1).stars);
        Assert.Equal(1, (int)Saved().Descendants("lastPlayedLevelId").Single());
        Run("release");
        // The win animation and the return to the map take a long time, hence the larger limit.
        Launch.Until("map", 1800);
        var icons = LevelSelectionCreator.Instance.levelIcons;
        Assert.Equal(IconState.Finished, icons[1].iconState);
        Assert.Equal(IconState.Unlocked, icons[2].iconState);

        // Touching an icon, holding it for 10 frames and then releasing it opens that level.
        Run("touchicon", 2);
        Run("frames", 10);
        Run("release");
        Launch.Until("Alive");
        Assert.Equal(2, Main.CurrentLevelId);
        Assert.Equal("Second Step", Main.CurrentLevelName);
        Hold();
        Assert.True(Player.instance.born);
        Assert.Equal(1, Main.GameSpeedNormalized, 2);
    }

    // The win's other transition: ImmediateLevelTransition goes straight into level 002; the won gate is destroyed,
    // which ends the transition (Gate.OnDestroy), so the map and the home icon take touches again.
    [Fact]
    public void ImmediateTransitionWinStartsLevelTwoAndEndsTheTransition()
    {
        // This is a static switch shared by all tests. The finally block resets it so that later
        // tests get the map transition again.
        Scenes.ImmediateTransition = true;
        try
        {
            Launch.Game();
            var won = Gate.currentInstance;
            WinLevelOne();
            Run("release");
            Launch.Until("Alive", 1200);
            Assert.Equal(2, Main.CurrentLevelId);
            // A destroyed Unity object converts to false, so this proves that the won gate was
            // destroyed. The new level's gate then becomes currentInstance.
            Assert.False(won);
            Assert.True(Gate.currentInstance);
            Assert.False(Main.InTransition);
        }
        finally
        {
            Scenes.ImmediateTransition = false;
        }
    }

    [Fact]
    public void RelaunchResumesAfterTheLastPlayedLevel()
    {
        var data = Launch.Game();
        WinLevelOne();
        Run("release");
        Launch.Until("map", 1800);

        // Relaunching keeps the same data directory. The levelPath check below confirms the
        // restart read the saves written before it.
        Run("relaunch");
        Launch.Until("map", 900);
        Assert.Equal(Path.Combine(Path.GetFullPath(data), "levels.xml"), SaveAndLoad.levelPath);
        // After the relaunch the current level is 2, the one after the saved lastPlayedLevelId of
        // 1.
        Assert.Equal(2, Main.CurrentLevelId);
        Assert.Equal(IconState.Finished, LevelSelectionCreator.Instance.levelIcons[1].iconState);
        Assert.Equal(IconState.Unlocked, LevelSelectionCreator.Instance.levelIcons[2].iconState);
        Run("touchicon", 2);
        Run("frames", 10);
        Run("release");
        Launch.Until("Alive");
        Assert.Equal(2, Main.CurrentLevelId);
    }

    // A circle radius set on the gate's collectable dots: after the win they wait on that circle around their star.
    [Fact]
    public void WonDotsWaitOnTheCircleAroundTheirStar()
    {
        Launch.Game();
        // The radius is set on the gate's emission collectable before the win, so the dots emitted
        // at the win use it.
        Gate.currentInstance.emissionCollectable.winPointCircleRadius = 2;
        WinLevelOne();
        int onCircle = 0;
        // onCircle counts dot-frames: one dot sitting on the circle for 10 frames is enough. The
        // loop stops early once that count is reached and gives up after 600 frames.
        for (int f = 0; f < 600 && onCircle < 10; f++)
        {
            Run("frames", 1);
            // Dots without a target are skipped. "On the circle" means within 0.01 units of 2 from
            // the target's position.
            onCircle += UnityEngine.Object.FindObjectsOfType<GateEmissionDot>().Count(d => d.target && Mathf.Abs(Vector3.Distance(d.transform.position, d.target.transform.position) - 2) < 0.01f);
        }
        Assert.True(onCircle >= 10, "no dot waits 2 units from its star");
    }

    // Enemy 1 waits for the GateUnlocker's condition (1 dot); the collectable gives it, Enemy 2 kills.
    [Fact]
    public void AfterADeathTheEnemyWaitingForTheGateConditionWaitsAgain()
    {
        Launch.Game(() =>
        {
            var l = Scenes.AddLevel(1, "Guarded", new Vector2(-10, 0), Vector2.zero);
            Scenes.AddCollectable(l, new Vector2(-10, 5));
            Scenes.AddGate(l, new Vector2(10, 0), 3);
            // With one dot needed, the single collectable at (-10,5) meets the unlocker's
            // condition, which Enemy 1's spawn condition "GateUnlock" waits on.
            l.Unlocker.dotsNeededToUnlockGate = 1;
            Scenes.AddEnemy(l, new Vector2(0, -6), 1).GetComponent<SpawnBehaviour>().spawnCondition = "GateUnlock";
            // Enemy 2 sits at (-4,5) on the way east from the collectable, so the move after the
            // collect kills the dot.
            Scenes.AddEnemy(l, new Vector2(-4, 5), 1);
        });
        // The lambda looks up "Enemy 1" by name at each call, so it reads whatever object has that
        // name in the current level after the respawn.
        System.Func<SpawnBehaviour.Spawned> guarded = () => Scenes.InCurrentLevel("Enemy 1").GetComponent<SpawnBehaviour>().SpawnStatus;
        Hold();
        Run("move", -10, 5, 30);
        Run("frames", 60);
        Assert.Equal(SpawnBehaviour.Spawned.Active, guarded());
        Run("move", -4, 5, 20);
        Run("frames", 10);
        Run("release");
        Launch.Until("Alive");
        // After the death the guarded enemy is Inactive again, because the collect that met its
        // condition was undone by the respawn.
        Assert.Equal(SpawnBehaviour.Spawned.Inactive, guarded());
    }
}
