// Issue 7: each kind of enemy and hazard does its job in a small level 001 built with the start's scene helpers
// (player start at (-13,-6)); time runs while the finger is held on the dot.
using System;
using UnityEngine;
using Xunit;

public class EnemyTests
{
    [Fact]
    public void TurretShotsFlyAlongTheirCurveKillThePlayerAndDieOffScreen()
    {
        Play(l =>
        {
            var shot = Prefab("Shot");
            shot.AddComponent<CircleCollider2D>().isTrigger = true;
            var sb = Scenes.Add<SpawnBehaviour>(shot);
            sb.activeOnStart = SpawnBehaviour.activeStates.WhenSpawned;
            sb.fadeInDuration = 0;
            var s = Scenes.Add<Shot>(shot);
            s.initialSpeed = 6;
            s.lifetime = 3;
            s.speedOverLifetime = AnimationCurve.Linear(0, 1, 1, 2);
            var turret = Prefab("Turret");
            Scenes.Add<Turret>(turret);
            Turret(l, "Aiming", new Vector2(0, 3), shot, turret, AimingType.Aim, 4).shotOptions.onlyShootIfInLineOfSight = true;
            Turret(l, "Fixed", new Vector2(10, 7), shot, turret, AimingType.DoNotAim, 0);
            Turret(l, "Blind", new Vector2(10, -7), shot, turret, AimingType.DoNotAim, 0).shotOptions.onlyShootIfInLineOfSight = true;
        });
        Hold(75);
        Shot up = null;
        for (int i = 0; i < 120 && !up; i++, Program.Run("frames", "1"))
            up = Array.Find(Shots(), x => x.transform.position.x > 5);
        Assert.True(up, "the fixed turret fired no shot");
        for (int i = 0; i < 60 && up.transform.position.y < 10; i++) Program.Run("frames", "1");
        Assert.True(up.transform.position.y > 10, "the shot did not fly up off the screen");
        Program.Run("frames", "130");
        Assert.Equal(GameState.Alive, MainScript.instance.GameState);
        Assert.False(up, "a shot off the screen is not destroyed");
        Assert.DoesNotContain(Shots(), x => x.transform.position.y < 0 && x.transform.position.x > 5);

        Shot aimed = null;
        for (int i = 0; i < 120 && !aimed; i++, Program.Run("frames", "1"))
            aimed = Array.Find(Shots(), x => x.transform.position.x < 5);
        Assert.True(aimed, "the aiming turret fired no shot");
        var p0 = aimed.transform.position;
        Program.Run("frames", "10");
        var p1 = aimed.transform.position;
        Program.Run("frames", "10");
        var p2 = aimed.transform.position;
        Assert.True(Vector3.Angle(p1 - p0, Player.instance.transform.position - p0) < 2, "the shot does not fly at the player");
        Assert.True((p2 - p1).magnitude > (p1 - p0).magnitude * 1.05f, "the shot does not speed up along its curve");
        Launch.Until("Dying", 120);
        Assert.True(aimed.GetComponent<SpawnBehaviour>().iAmTheKiller);
    }

    [Fact]
    public void SwitchOnKillsItsEnemyWithItsDependentsSpawnsItsTriggeredUnitsAndSetsSpeed()
    {
        Play(l =>
        {
            var sw = Obj("Switch", l.Root.transform, new Vector2(-9, -6));
            sw.AddComponent<CircleCollider2D>().isTrigger = true;
            var link = Scenes.Add<Switch>(sw);
            var boss = Enemy<RotatingEnemy>(l, "Boss", new Vector2(5, 5));
            boss.switchLink = link;
            boss.switchInfluence.causeDeath = true;
            boss.dependingEnemies = new Enemy[] { Enemy<RotatingEnemy>(l, "Minion", new Vector2(8, 5)) };
            var successor = Enemy<RotatingEnemy>(l, "Successor", new Vector2(5, -3)).GetComponent<SpawnBehaviour>();
            successor.activeOnStart = SpawnBehaviour.activeStates.WhenSpawned;
            boss.triggeredUnits = new[] { successor };
            Enemy<RotatingEnemy>(l, "Wheel", new Vector2(0, 8)).switchLink = link;
        });
        GameObject boss = Running("Boss"), minion = Running("Minion"), successor = Running("Successor");
        var wheel = Running("Wheel").transform;
        Hold(75);
        Program.Run("frames", "60");
        Assert.Equal(0, wheel.eulerAngles.z);
        Assert.False(successor.GetComponent<RotatingEnemy>().enabled);

        Program.Run("move", "-9", "-6", "10");
        Program.Run("frames", "70");
        Assert.False(boss, "the switch did not kill its enemy");
        Assert.False(minion, "the depending enemy survived");
        Program.Run("frames", "40");
        Assert.Equal(SpawnBehaviour.Spawned.Active, successor.GetComponent<SpawnBehaviour>().SpawnStatus);
        Assert.True(successor.GetComponent<RotatingEnemy>().enabled && successor.GetComponent<Collider2D>().enabled);
        float a = wheel.eulerAngles.z;
        Program.Run("frames", "60");
        Assert.Equal(50, Turned(a, wheel.eulerAngles.z), 0);
    }

    [Fact]
    public void RotatingEnemyTurnsAtItsSpeedOrAlongItsCurveAndItsSoundFollows()
    {
        Play(l =>
        {
            var spinner = Enemy<RotatingEnemy>(l, "Spinner", new Vector2(0, 5));
            spinner.speed = 5;
            Scenes.Add<SimpleProximityBasedSound>(spinner.gameObject);
            var curved = Enemy<RotatingEnemy>(l, "Curved", new Vector2(0, -5));
            curved.speed = 1;
            curved.customizeRotation = true;
            curved.customRotationCurve = AnimationCurve.Linear(0, 0, 4, 360);
            Scenes.Add<SimpleProximityBasedSound>(curved.gameObject);
        });
        Transform spin = Running("Spinner").transform, curve = Running("Curved").transform;
        Hold(90);
        float a = spin.eulerAngles.z, b = curve.eulerAngles.z;
        Program.Run("frames", "60");
        Assert.Equal(50, Turned(a, spin.eulerAngles.z), 0);
        Assert.Equal(90, Turned(b, curve.eulerAngles.z), 0);
        Assert.Equal(5, spin.GetComponent<SimpleProximityBasedSound>().multiplicator);
        Assert.Equal(1, curve.GetComponent<SimpleProximityBasedSound>().multiplicator);

        Program.Run("release");
        Program.Run("frames", "180");
        a = spin.eulerAngles.z;
        b = curve.eulerAngles.z;
        Program.Run("frames", "60");
        Assert.Equal(a, spin.eulerAngles.z);
        Assert.Equal(b, curve.eulerAngles.z);
        Assert.Equal(0, curve.GetComponent<SimpleProximityBasedSound>().multiplicator);
    }

    [Fact]
    public void FollowEnemyWakesWaitsChasesGrowsAndExplodesSettingOffItsAlarmForRepelledFollowers()
    {
        Play(l =>
        {
            var alarm = Scenes.Add<Alarm>(Obj("Alarm", l.Root.transform, new Vector2(15, 9)));
            var hunter = Enemy<FollowEnemy>(l, "Hunter", new Vector2(-3, -6));
            hunter.speed = 3;
            hunter.rotateSpeed = 10;
            hunter.triggeredAlarm = alarm;
            var o = hunter.enemyOptions;
            o.onlyAttackIfCloseToPlayer = true;
            o.maxAttackDistance = 8;
            o.waitTimeBeforeStartingToAttack = 0.5f;
            o.wakeupEffect = Prefab("Wake Up");
            o.wakeupEffect.AddComponent<ParticleSystem>();
            o.exploding = true;
            o.explodeCounter = 1.5f;
            o.explosionGrowCurve = AnimationCurve.Linear(0, 1, 1, 2);
            o.explosionStrength = 5;
            o.explosion = Prefab("Explosion");
            Scenes.Add<Explosion>(o.explosion);
            for (int i = 0; i < 2; i++)
            {
                var f = Enemy<FollowEnemy>(l, "Follower " + i, new Vector2(14, 8 + 0.3f * i));
                f.rotateSpeed = 10;
                f.switchLink = alarm;
                f.switchInfluence.triggerFollow = true;
                f.enemyOptions.onlyAttackIfCloseToPlayer = true;
                f.enemyOptions.maxAttackDistance = 1;
            }
        });
        GameObject hunter = Running("Hunter"), f0 = Running("Follower 0"), f1 = Running("Follower 1");
        Vector3 start = hunter.transform.position, f0Start = f0.transform.position;
        Hold(75);
        Program.Run("frames", "30");
        Assert.Equal(start, hunter.transform.position);
        Assert.Equal(f0Start, f0.transform.position);

        Program.Run("move", "-9", "-6", "5");
        Program.Run("frames", "25");
        Assert.Equal(start, hunter.transform.position);
        Assert.False(hunter.GetComponent<FollowEnemy>().IsFollowingPlayer());
        Program.Run("frames", "45");
        var p = Player.instance.transform.position;
        Assert.True(hunter.GetComponent<FollowEnemy>().IsFollowingPlayer());
        Assert.True(Vector3.Distance(hunter.transform.position, p) < Vector3.Distance(start, p) - 1, "the hunter does not chase");
        Assert.True(hunter.transform.localScale.x > 1.3f, "the exploding hunter does not grow");
        Assert.Equal(1, Scenes.InCurrentLevel("Alarm").GetComponent<Alarm>().Progress);
        Assert.True(Vector3.Distance(f0.transform.position, p) < Vector3.Distance(f0Start, p) - 0.5f, "the alarm did not wake the followers");
        Assert.True(Vector3.Distance(f0.transform.position, f1.transform.position) > 1.4f, "the followers are not kept apart");

        Launch.Until("Dying", 60);
        Assert.False(hunter, "the hunter did not explode");
        Assert.True(MainScript.instance.CurrentLevelObject.GetComponentInChildren<Explosion>(), "no explosion killed the player");
    }

    // ---- level building (as a designer sets the inspector) ----

    static void Play(Action<Scenes.Level> build)
    {
        prefabs = null;
        Launch.Game(() => build(Scenes.AddLevel(1, "Enemies", new Vector2(-13, -6), Vector2.zero)));
    }

    // Holds the finger on the dot for n frames (the game speed rises to 1 within a second).
    static void Hold(int frames)
    {
        Assert.True(Program.Run("touchdot"));
        Program.Run("frames", frames.ToString());
    }

    // Degrees turned from angle a to angle b (-180..180).
    static float Turned(float a, float b)
    {
        return ((b - a) % 360 + 540) % 360 - 180;
    }

    static Shot[] Shots()
    {
        return MainScript.instance.CurrentLevelObject.GetComponentsInChildren<Shot>();
    }

    static GameObject Running(string name)
    {
        var go = Scenes.InCurrentLevel(name);
        Assert.True(go, name + " not in the running level");
        return go;
    }

    static GameObject Obj(string name, Transform parent, Vector2 position)
    {
        var go = new GameObject(name);
        if (parent) go.transform.parent = parent;
        go.transform.localPosition = position;
        return go;
    }

    // A visible object: sprite renderer with a glowing material, as the enemy art has.
    static GameObject Art(string name, Transform parent, Vector2 position)
    {
        var go = Obj(name, parent, position);
        var m = new Material(Shader.Find("Sprites/Default")) { name = name };
        m.SetFloat("_GlowStrength", 0.5f);
        go.AddComponent<SpriteRenderer>().sharedMaterial = m;
        return go;
    }

    // A prefab asset: an active object under an inactive holder (Instantiate copies it active).
    static GameObject Prefab(string name)
    {
        if (!prefabs)
        {
            prefabs = new GameObject("Test Prefabs");
            prefabs.SetActive(false);
        }
        return Art(name, prefabs.transform, Vector2.zero);
    }
    static GameObject prefabs;

    // A still enemy with a turret that shoots every half second after its initial delay.
    static RotatingEnemy Turret(Scenes.Level l, string name, Vector2 position, GameObject shot, GameObject turret, AimingType aim, float initialDelay)
    {
        var e = Enemy<RotatingEnemy>(l, name, position);
        e.speed = 0;
        e.shotOptions.isShooting = true;
        e.shotOptions.shotPrefab = shot;
        e.shotOptions.turretPrefab = turret;
        e.shotOptions.aimingType = aim;
        e.shotOptions.rotationSpeed = 0;
        e.shotOptions.delayRandomization = 0;
        e.shotOptions.initialShotDelay = initialDelay;
        return e;
    }

    // An enemy of the level: art, a trigger circle, a SpawnBehaviour active on start and the enemy script.
    static T Enemy<T>(Scenes.Level l, string name, Vector2 position, float radius = 0.5f) where T : Enemy
    {
        var go = Art(name, l.Root.transform, position);
        go.AddComponent<CircleCollider2D>().radius = radius;
        go.GetComponent<CircleCollider2D>().isTrigger = true;
        Scenes.Add<SpawnBehaviour>(go).activeOnStart = SpawnBehaviour.activeStates.OnStart;
        l.Enemies.Add(go);
        return Scenes.Add<T>(go);
    }
}
