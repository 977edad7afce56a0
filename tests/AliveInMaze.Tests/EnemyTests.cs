// Issue 7: each kind of enemy and hazard does its job in a small level 001 built with the start's scene helpers
// (player start at (-13,-6)); time runs while the finger is held on the dot.
using System;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Builds small scenes in level 1 from code, as a designer would in the inspector, then drives the
/// running game frame by frame through Program.Run and Launch commands to check each enemy, hazard
/// and helper. Each test hands Play a builder that adds objects to the level. It then holds the
/// finger on the dot with Hold so that game time runs, and steps frames or waits with UntilGameTime
/// before asserting on positions, angles, component states, played sounds or the game state. Enemy,
/// Art, Obj and Prefab build the objects; Running, Near and Turned read them back.
/// </summary>
public class EnemyTests
{
    /// <summary>
    /// Three still turrets. Aiming at (0,3) aims after an initial delay of 4 and shoots only with
    /// the player in sight. Fixed at (10,7) fires unaimed from the start. Blind at (10,-7) fires
    /// unaimed, but only with the player in sight.
    /// </summary>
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
            s.player = Scenes.Player.gameObject;                            // set beforehand, as a designer may
            var turret = Prefab("Turret");
            Scenes.Add<Turret>(turret);
            Turret(l, "Aiming", new Vector2(0, 3), shot, turret, AimingType.Aim, 4).shotOptions.onlyShootIfInLineOfSight = true;
            Turret(l, "Fixed", new Vector2(10, 7), shot, turret, AimingType.DoNotAim, 0);
            Turret(l, "Blind", new Vector2(10, -7), shot, turret, AimingType.DoNotAim, 0).shotOptions.onlyShootIfInLineOfSight = true;
        });
        Hold(75);
        Shot up = null;
        // The increment steps one frame after each failed search, for up to 120 frames. A missing
        // Shot converts to false, so the loop ends once a shot right of x 5 exists; only Fixed or
        // Blind can make one.
        for (int i = 0; i < 120 && !up; i++, Program.Run("frames", "1"))
            up = Array.Find(Shots(), x => x.transform.position.x > 5);
        Assert.True(up, "the fixed turret fired no shot");
        // Waits up to 60 more frames for the shot to pass y 10; the assertion after the loop fails
        // if it never does.
        for (int i = 0; i < 60 && up.transform.position.y < 10; i++) Program.Run("frames", "1");
        Assert.True(up.transform.position.y > 10, "the shot did not fly up off the screen");
        // The dot must still be alive here. Assert.False on the shot passes because Unity treats a
        // destroyed object as false.
        Program.Run("frames", "130");
        Assert.Equal(GameState.Alive, MainScript.instance.GameState);
        Assert.False(up, "a shot off the screen is not destroyed");
        // No shot may be in the lower right where Blind stands: the test expects that turret,
        // which needs the player in sight, to have fired nothing.
        Assert.DoesNotContain(Shots(), x => x.transform.position.y < 0 && x.transform.position.x > 5);

        Shot aimed = null;
        for (int i = 0; i < 120 && !aimed; i++, Program.Run("frames", "1"))
            aimed = Array.Find(Shots(), x => x.transform.position.x < 5);
        Assert.True(aimed, "the aiming turret fired no shot");
        // Three positions 10 frames apart. The first step must point within 2 degrees of the
        // player as seen from p0, and the second step must be at least 5% longer, because the
        // speed curve keeps rising.
        var p0 = aimed.transform.position;
        Program.Run("frames", "10");
        var p1 = aimed.transform.position;
        Program.Run("frames", "10");
        var p2 = aimed.transform.position;
        Assert.True(Vector3.Angle(p1 - p0, Player.instance.transform.position - p0) < 2, "the shot does not fly at the player");
        Assert.True((p2 - p1).magnitude > (p1 - p0).magnitude * 1.05f, "the shot does not speed up along its curve");
        // The aimed shot then reaches the dot within 120 frames, and its SpawnBehaviour records it
        // as the killer.
        Launch.Until("Dying", 120);
        Assert.True(aimed.GetComponent<SpawnBehaviour>().iAmTheKiller);
    }

    /// <summary>
    /// Boss and Wheel share one Switch at (-9,-6), but only Boss has causeDeath. Minion depends on
    /// Boss, and Successor waits (WhenSpawned) as Boss's triggered unit.
    /// </summary>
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
        // Before the finger reaches the switch, the wheel has not turned and the successor's enemy
        // script is still off.
        Program.Run("frames", "60");
        Assert.Equal(0, wheel.eulerAngles.z);
        Assert.False(successor.GetComponent<RotatingEnemy>().enabled);

        // Moves the finger onto the switch over 10 frames. Seventy frames later boss and minion
        // must be destroyed, and the successor must be active 40 frames after that.
        Program.Run("move", "-9", "-6", "10");
        Program.Run("frames", "70");
        Assert.False(boss, "the switch did not kill its enemy");
        Assert.False(minion, "the depending enemy survived");
        Program.Run("frames", "40");
        Assert.Equal(SpawnBehaviour.Spawned.Active, successor.GetComponent<SpawnBehaviour>().SpawnStatus);
        Assert.True(successor.GetComponent<RotatingEnemy>().enabled && successor.GetComponent<Collider2D>().enabled);
        // Wheel now turns 50 degrees in 60 frames. The angle is measured with Turned, so a pass
        // through 360 does not read as a jump back.
        float a = wheel.eulerAngles.z;
        Program.Run("frames", "60");
        Assert.Equal(50, Turned(a, wheel.eulerAngles.z), 0);
    }

    /// <summary>
    /// Spinner turns at speed 5. Curved has speed 1 but customizeRotation, so its angle follows a
    /// curve from 0 to 360 degrees over 4. Both carry a proximity sound.
    /// </summary>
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
        // Holding 90 frames lets the game speed reach 1 first. The next 60 frames then give 50
        // degrees for Spinner and 90 for Curved, a quarter of the curve's 360 over 4.
        Hold(90);
        float a = spin.eulerAngles.z, b = curve.eulerAngles.z;
        Program.Run("frames", "60");
        Assert.Equal(50, Turned(a, spin.eulerAngles.z), 0);
        Assert.Equal(90, Turned(b, curve.eulerAngles.z), 0);
        // The sound's multiplicator matches the rotating speed while time runs: 5 and 1.
        Assert.Equal(5, spin.GetComponent<SimpleProximityBasedSound>().multiplicator);
        Assert.Equal(1, curve.GetComponent<SimpleProximityBasedSound>().multiplicator);

        // After release and 180 settling frames, neither enemy turns in 60 more frames, and
        // Curved's sound multiplicator is 0.
        Program.Run("release");
        Program.Run("frames", "180");
        a = spin.eulerAngles.z;
        b = curve.eulerAngles.z;
        Program.Run("frames", "60");
        Assert.Equal(a, spin.eulerAngles.z);
        Assert.Equal(b, curve.eulerAngles.z);
        Assert.Equal(0, curve.GetComponent<SimpleProximityBasedSound>().multiplicator);
    }

    // Default level 001: the dot's cast toward a finger that jumped past the enemy at (4,2) hits the enemy, not the dot.
    [Fact]
    public void AFingerJumpingAcrossAnEnemyInOneFrameKillsTheDot()
    {
        Launch.Game();
        // Touching the dot and moving it in steps to (-12,0) and then (1,2) keeps it alive, so
        // only the jump in the next command crosses the enemy.
        Launch.Run("touchdot", "frames 75", "move -12 0 20", "move 1 2 30", "frames 5");
        Assert.Equal(GameState.Alive, MainScript.instance.GameState);
        Launch.Run("touchworld 7 2", "frames 1");
        Assert.Equal(GameState.Dying, MainScript.instance.GameState);
    }

    /// <summary>
    /// Hunter at (-3,-6) is 10 units from the player start at (-13,-6), beyond its
    /// maxAttackDistance of 8. It stays put until the finger moves to (-9,-6), 6 units away. The
    /// followers start 0.3 apart near the alarm with a reach of only 1, so only the alarm can start
    /// them.
    /// </summary>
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
        // Thirty running frames in which nobody moves, as the player is out of every reach.
        Program.Run("frames", "30");
        Assert.Equal(start, hunter.transform.position);
        Assert.Equal(f0Start, f0.transform.position);

        // Within reach now, yet the test expects the hunter still to wait after 25 frames, as its
        // 0.5 s before attacking has not passed.
        Program.Run("move", "-9", "-6", "5");
        Program.Run("frames", "25");
        Assert.Equal(start, hunter.transform.position);
        Assert.False(hunter.GetComponent<FollowEnemy>().IsFollowingPlayer());
        // Forty-five frames later the hunter chases and has grown past 1.3 along its 1 to 2 curve.
        // Its alarm is fully set off and has moved the followers closer; starting 0.3 apart, they
        // must now be more than 1.4 apart.
        Program.Run("frames", "45");
        var p = Player.instance.transform.position;
        Assert.True(hunter.GetComponent<FollowEnemy>().IsFollowingPlayer());
        Assert.True(Vector3.Distance(hunter.transform.position, p) < Vector3.Distance(start, p) - 1, "the hunter does not chase");
        Assert.True(hunter.transform.localScale.x > 1.3f, "the exploding hunter does not grow");
        Assert.Equal(1, Scenes.InCurrentLevel("Alarm").GetComponent<Alarm>().Progress);
        Assert.True(Vector3.Distance(f0.transform.position, p) < Vector3.Distance(f0Start, p) - 0.5f, "the alarm did not wake the followers");
        Assert.True(Vector3.Distance(f0.transform.position, f1.transform.position) > 1.4f, "the followers are not kept apart");

        // The explosion kills the player within 60 frames; the hunter is gone and an Explosion is
        // left in the level.
        Launch.Until("Dying", 60);
        Assert.False(hunter, "the hunter did not explode");
        Assert.True(MainScript.instance.CurrentLevelObject.GetComponentInChildren<Explosion>(), "no explosion killed the player");
    }

    /// <summary>
    /// Four patrols of two waypoints each, plus a chain. Round pauses 0.5 s at each waypoint.
    /// Shuttle runs its open path once and is killed at the end. Steered is synced with Round. Car
    /// must stop before the wall at (7,-8).
    /// </summary>
    [Fact]
    public void PatrolEnemiesFollowTheirWaypointsPathsAndChainAndStopBeforeAWall()
    {
        var exceptions = CountExceptions();
        Play(l =>
        {
            var round = Patrol(l, "Round", new Vector2(-5, 6), new Vector2(5, 6));
            round.patrolPause = 0.5f;
            round.rotationSpeed = 2;
            var shuttle = Patrol(l, "Shuttle", new Vector2(-10, 2), new Vector2(10, 2));
            shuttle.closedPath = shuttle.looping = false;
            shuttle.killAfterPathFinished = true;
            shuttle.movementOffset = 0.5f;
            var steered = Patrol(l, "Steered", new Vector2(-10, -2), new Vector2(-2, -2));
            steered.movementType = MovementType.EulerBased;
            steered.speedCurve = AnimationCurve.Linear(0, 1, 1, 1);
            steered.normalizePathDuration = 2;                              // both used by function paths only
            steered.syncWithPatrolEnemy = round;
            var car = Patrol(l, "Car", new Vector2(0, -8), new Vector2(14, -8));
            car.obstacleWatch.stopIfObstacleUpfront = true;
            car.soundScape = PatrolEnemy.SoundScape.Car;
            Scenes.AddWall(l, new Vector2(7, -8), new Vector2(1, 3));
            // The chain holds an inactive Link patrol; after Play the test expects three active
            // PatrolEnemy links under the chain.
            var chain = Scenes.Add<CattleChain>(Obj("Chain", l.Root.transform, Vector2.zero));
            chain.numberOfChainLinks = 3;
            chain.colors = new[] { Color.red, Color.blue };
            var link = Patrol(l, "Link", new Vector2(-14, 9), new Vector2(14, 9)).gameObject;
            link.transform.parent = chain.transform;
            link.SetActive(false);
        });
        Transform round = Running("Round").transform, shuttle = Running("Shuttle").transform, steered = Running("Steered").transform, car = Running("Car").transform;
        var links = Running("Chain").GetComponentsInChildren<PatrolEnemy>();
        Assert.Equal(3, links.Length);
        // Counts the car honks already played, so the end checks for exactly one new honk.
        int honks = DarkTonic.MasterAudio.MasterAudio.PlayedSounds.Count(x => x == SoundEvents.carHonk);
        Hold(30);
        UntilGameTime(1);
        Near(new Vector2(0, 6), round);
        Near(new Vector2(5, 2), shuttle);
        Near(new Vector2(-5, -2), steered);
        // The link x positions, sorted, must lie 2 apart, within 0.1.
        var xs = links.Select(x => x.transform.position.x).OrderBy(x => x).ToArray();
        Assert.True(Mathf.Abs(xs[1] - xs[0] - 2) < 0.1f && Mathf.Abs(xs[2] - xs[1] - 2) < 0.1f, "links not 10 x 0.2 units apart: " + string.Join(", ", xs));
        // The glow colour of one link is read now and must have changed by 2.2 s.
        var glow = links[2].GetComponent<SpriteRenderer>().material.GetColor("_GlowColor");
        // At 2.2 s Round waits at its second waypoint, and Shuttle has been destroyed at the end
        // of its open path.
        UntilGameTime(2.2f);
        Assert.Equal(new Vector3(5, 6, 0), round.position);
        Assert.False(shuttle, "the open path did not end");
        Near(new Vector2(-6.3f, -2), steered, 1);     // turned back near waypoint 2 at 1.46 s
        Assert.True(steered.up.x < -0.99f);
        Assert.NotEqual(glow, links[2].GetComponent<SpriteRenderer>().material.GetColor("_GlowColor"));
        // At 3.4 s Round is still at (5,6); by 5.3 s it is halfway back. The car has stopped
        // between x 3 and 6.5, and it stays there up to 6 s after one honk.
        UntilGameTime(3.4f);
        Assert.Equal(new Vector3(5, 6, 0), round.position);
        Near(new Vector2(-6.5f, -2), steered, 1);     // and again near waypoint 1 at 2.78 s
        Assert.True(steered.up.x > 0.99f);
        UntilGameTime(5.3f);
        Near(new Vector2(0, 6), round);
        Assert.InRange(car.position.x, 3, 6.5f);
        float x = car.position.x;
        UntilGameTime(6);
        Assert.Equal(x, car.position.x);
        Assert.Equal(honks + 1, DarkTonic.MasterAudio.MasterAudio.PlayedSounds.Count(h => h == SoundEvents.carHonk));
        Assert.Equal(0, exceptions());
    }

    /// <summary>
    /// Charger at (0,-6) first turns toward the player at 2 rad/s, then charges for its attackTime
    /// of 1.5 s. Its trail's emission rate follows its speed.
    /// </summary>
    [Fact]
    public void ChargingEnemyTurnsToThePlayerThenChargesForItsAttackTimeWithEmissionFollowingSpeed()
    {
        var exceptions = CountExceptions();
        Play(l =>
        {
            Enemy<ChargingEnemy>(l, "Silent", new Vector2(14, 8)).speed = 0;   // no proximity sound
            var charger = Enemy<ChargingEnemy>(l, "Charger", new Vector2(0, -6));
            charger.enemyOptions.rotationSpeed = 2;
            charger.enemyOptions.attackTime = 1.5f;
            charger.GetComponent<Collider2D>().isTrigger = false;           // solid: it kills on collision
            Scenes.Add<SimpleProximityBasedSound>(charger.gameObject);
            Scenes.Add<EmissionDependingOnSpeed>(Obj("Trail", charger.transform, Vector2.zero).AddComponent<ParticleSystem>().gameObject);
        });
        var charger = Running("Charger").transform;
        var trail = charger.GetComponentInChildren<ParticleSystem>();
        Hold(30);
        UntilGameTime(0.5f);
        Near(new Vector2(0, -6), charger, 0.01f);
        Assert.InRange(Turned(0, charger.eulerAngles.z), 52, 62);     // 2 rad/s toward the player on its left
        Assert.Equal(0, trail.GetEmissionRate());
        // From the charge start at 0.79 s: at 1.5 s that is 0.71 s x 5 = 3.55 units left of 0,
        // near -3.6. At 2.2 s it is 1.41 s x 5 = 7.05, near -7.1.
        UntilGameTime(1.5f);
        Near(new Vector2(-3.6f, -6), charger, 0.3f);                // charging since 0.79 s at speed 5
        Assert.Equal(50, trail.GetEmissionRate());

        // The finger moves to (-13,4), but the charge keeps its heading. The attack ends at 0.79 +
        // 1.5 = 2.29 s, so at 2.5 s the charger stands and its trail emits nothing.
        Program.Run("move", "-13", "4", "10");
        UntilGameTime(2.2f);
        Near(new Vector2(-7.1f, -6), charger, 0.3f);                // straight on, not after the player
        UntilGameTime(2.5f);
        var p = charger.position;
        Program.Run("frames", "3");
        Assert.Equal(p, charger.position);                          // attack time over: turning again
        Assert.Equal(0, trail.GetEmissionRate());
        Assert.Equal(0, exceptions());
        // Its solid collider then kills the player within 300 frames.
        Launch.Until("Dying", 300);
        Assert.True(charger.GetComponent<SpawnBehaviour>().iAmTheKiller);
    }

    /// <summary>
    /// Bouncer starts at (10,0), turned -45 degrees, at speed 10. Ball moves right at 10 units a
    /// second from (15,0) and is registered with the handler after Play has built it.
    /// </summary>
    [Fact]
    public void BounceEnemyAndBounceHandlerBounceOffTheScreenBorders()
    {
        Ball ball = null;
        Play(l =>
        {
            var bouncer = Enemy<BounceEnemy>(l, "Bouncer", new Vector2(10, 0));
            bouncer.speed = 10;
            bouncer.transform.rotation = Quaternion.Euler(0, 0, -45);
            bouncer.gameObject.AddComponent<Rigidbody2D>().isKinematic = true;
            Scenes.Add<BounceHandler>(Obj("BounceHandler", null, Vector2.zero));
            ball = Obj("Ball", null, new Vector2(15, 0)).AddComponent<Ball>();
        });
        var b = Running("Bouncer").transform;
        BounceHandler.instance.Register(ball);
        int bounces = DarkTonic.MasterAudio.MasterAudio.PlayedSounds.Count(x => x == SoundEvents.bounceHit);
        Hold(30);
        Vector2 max = Vector2.zero;
        // Steps one frame at a time until game time 2.5 s, at most 300 frames, keeping the highest
        // x and y the bouncer reached; these are expected near the right and top borders.
        for (int i = 0; i < 300 && MainScript.instance.CurrentGameTime < 2.5f; i++)
        {
            Program.Run("frames", "1");
            max = new Vector2(Mathf.Max(max.x, b.position.x), Mathf.Max(max.y, b.position.y));
        }
        Assert.InRange(max.x, 16.5f, 17.8f);
        Assert.InRange(max.y, 8.5f, 10);
        Near(new Vector2(6.9f, 1.3f), b, 0.8f);                       // down-left after the right and top borders
        // Two bounce sounds, one per border, and the ball has turned back to move left before x
        // 17.8.
        Assert.Equal(bounces + 2, DarkTonic.MasterAudio.MasterAudio.PlayedSounds.Count(x => x == SoundEvents.bounceHit));
        Assert.True(ball.velocity.x < 0 && ball.transform.position.x < 17.8f, "the bounce handler did not bounce the ball");
    }

    // The one kind of object BounceHandler moves (the game has no IBouncable of its own).
    class Ball : MonoBehaviour, IBouncable
    {
        public Vector3 velocity = new Vector3(10, 0, 0);
        void Update() { transform.position += velocity * Time.deltaTime; }
        public Vector3 GetPosition() { return transform.position; }
        public Vector3 GetVelocity() { return velocity; }
        public Vector3 GetSize() { return new Vector3(0.5f, 0.5f, 0); }
        public void SetVelocity(Vector3 v) { velocity = v; }
    }

    /// <summary>
    /// Bomb follows at speed 2 and explodes after 1.5 s. An initial shot delay of 100 means its
    /// turret only rides along during this test. ReviveEntity with a spawn delay of 1 brings back a
    /// copy.
    /// </summary>
    [Fact]
    public void ExplodedBombWithFuseAndTurretIsRevivedAfterItsDelay()
    {
        Play(l =>
        {
            var bomb = Enemy<FollowEnemy>(l, "Bomb", new Vector2(5, -6));
            bomb.speed = 2;
            bomb.rotateSpeed = 10;
            bomb.enemyOptions.exploding = true;
            bomb.enemyOptions.explodeCounter = 1.5f;
            bomb.enemyOptions.explosionGrowCurve = AnimationCurve.Linear(0, 1, 1, 1.5f);
            bomb.shotOptions.isShooting = true;
            bomb.shotOptions.initialShotDelay = 100;
            bomb.shotOptions.turretPrefab = Prefab("Turret");
            Scenes.Add<Turret>(bomb.shotOptions.turretPrefab);
            Scenes.Add<ReviveEntity>(bomb.gameObject).spawnDelay = 1;
            Scenes.Add<FuseBurnDown>(Obj("Fuse", bomb.transform, Vector2.up)).referencedEnemy = bomb;
        });
        var bomb = Running("Bomb");
        Transform fuse = bomb.transform.Find("Fuse"), turret = Running("Turret").transform;
        Hold(30);
        // At 1 s, 1 of 6 s burnt leaves 5/6, about 0.83 of the fuse, inside the 0.8 to 0.87
        // checked.
        UntilGameTime(1);
        Assert.True(bomb.transform.position.x < 4, "the bomb does not follow the player");
        Assert.Equal(bomb.transform.position, turret.position);
        Assert.InRange(fuse.localScale.x, 0.8f, 0.87f);          // 1 s of its 6 s burnt down while following
        // By 1.6 s plus one frame the 1.5 s counter has run out, and bomb and turret are both
        // destroyed.
        UntilGameTime(1.6f);
        Program.Run("frames", "1");
        Assert.False(bomb, "the bomb did not explode");
        Assert.False(turret, "the turret outlived its enemy");

        // The revived copy appears at once at the start point, still, with its follow script off.
        var copy = Running("Bomb(Clone)");
        Assert.True(copy.activeInHierarchy);
        Near(new Vector2(5, -6), copy.transform, 0.01f);
        Assert.False(copy.GetComponent<FollowEnemy>().enabled);
        UntilGameTime(2.5f);
        Assert.False(copy.GetComponent<FollowEnemy>().enabled);     // spawn delay of 1 s
        // The 31 frames after 2.7 s cover the fade-in; the copy then follows again with a fresh
        // fuse and its own turret.
        UntilGameTime(2.7f);
        Program.Run("frames", "31");                                // and the fade-in
        Assert.True(copy.GetComponent<FollowEnemy>().enabled);
        Assert.InRange(copy.transform.Find("Fuse").localScale.x, 0.9f, 1);     // a new fuse
        Assert.True(copy.transform.position.x < 5, "the revived bomb does not follow");
        Assert.Equal(copy.transform.position, Running("Turret").transform.position);
    }

    /// <summary>
    /// Guard waits for the GateUnlock condition, Late spawns after 1 s, Ghost pulses on and off,
    /// and Phone and Tablet exist only on their kind of device. The collectable at (-10,-6) is
    /// where the finger later goes.
    /// </summary>
    [Fact]
    public void SpawnBehaviourSpawnsLateOnConditionAndDeviceGhostsDespawnsAndTurnsTheKillerRed()
    {
        Play(l =>
        {
            var unlocker = Scenes.Add<GateUnlocker>(Obj("GateUnlocker", l.Root.transform, Vector2.zero));
            unlocker.dotsNeededToUnlockGate = 1;
            unlocker.collectablesNeededToUnlockGate = 9;
            Enemy<RotatingEnemy>(l, "Guard", new Vector2(-5, -6)).GetComponent<SpawnBehaviour>().spawnCondition = "GateUnlock";
            Enemy<RotatingEnemy>(l, "Late", new Vector2(5, 5)).GetComponent<SpawnBehaviour>().spawnDelay = 1;
            Scenes.AddCollectable(l, new Vector2(-10, -6));
            Enemy<RotatingEnemy>(l, "Ghost", new Vector2(10, 5)).GetComponent<SpawnBehaviour>().renderBehaviour.pulsateOnOff = true;
            Enemy<RotatingEnemy>(l, "Phone", new Vector2(10, -5)).GetComponent<SpawnBehaviour>().deviceRequirement = ScreenDependency.Phone;
            Enemy<RotatingEnemy>(l, "Tablet", new Vector2(12, -5)).GetComponent<SpawnBehaviour>().deviceRequirement = ScreenDependency.Tablet;
        });
        GameObject late = Running("Late"), guard = Running("Guard"), ghost = Running("Ghost");
        Assert.Null(Scenes.InCurrentLevel("Tablet"));                 // the screen of 1280x720 is a phone
        Assert.True(Running("Phone").GetComponent<RotatingEnemy>().enabled);
        Assert.Equal(SpawnBehaviour.Spawned.Inactive, guard.GetComponent<SpawnBehaviour>().SpawnStatus);

        Hold(30);
        UntilGameTime(0.9f);
        Assert.False(late.GetComponent<Collider2D>().enabled);
        // Up to 3 s the Ghost's collider must be seen both on and off, with the Ghost fully
        // transparent whenever it is off; Late stays off before 1.2 s.
        bool seenOn = false, seenOff = false;
        for (int i = 0; i < 300 && MainScript.instance.CurrentGameTime < 3; i++)
        {
            Program.Run("frames", "1");
            bool on = ghost.GetComponent<Collider2D>().enabled;
            seenOn |= on;
            seenOff |= !on;
            if (!on) Assert.Equal(0, ghost.GetComponent<SpriteRenderer>().color.a);
            if (MainScript.instance.CurrentGameTime < 1.2f)
                Assert.False(late.GetComponent<RotatingEnemy>().enabled);
        }
        Assert.True(seenOn && seenOff, "the ghost does not turn its collider on and off");
        Assert.True(late.GetComponent<RotatingEnemy>().enabled && late.GetComponent<Collider2D>().enabled);
        // Late is despawned but stays enabled at first, with its alpha unchanged while enabled;
        // within 95 frames it is off and invisible.
        late.GetComponent<SpawnBehaviour>().TriggerSpawn(false);
        Program.Run("frames", "1");
        Assert.True(late.GetComponent<RotatingEnemy>().enabled);       // despawns after its delay too
        float alpha = late.GetComponent<SpriteRenderer>().color.a;
        for (int i = 0; i < 95; i++, Program.Run("frames", "1"))
            if (late.GetComponent<RotatingEnemy>().enabled) Assert.Equal(alpha, late.GetComponent<SpriteRenderer>().color.a);   // no fade-in first
        Assert.False(late.GetComponent<RotatingEnemy>().enabled || late.GetComponent<Collider2D>().enabled);
        Assert.Equal(0, late.GetComponent<SpriteRenderer>().color.a);

        // Guard spawns only after the finger reaches the collectable.
        Assert.False(guard.GetComponent<Collider2D>().enabled);
        Program.Run("move", "-10", "-6", "10");
        Program.Run("frames", "40");
        Assert.Equal(SpawnBehaviour.Spawned.Active, guard.GetComponent<SpawnBehaviour>().SpawnStatus);
        Assert.True(guard.GetComponent<Collider2D>().enabled, "the guard did not spawn on its condition");
        // Despawned with the second argument true, Guard is Inactive two frames later. It is then
        // spawned the same way, and the finger moves onto it at (-5,-6).
        guard.GetComponent<SpawnBehaviour>().TriggerSpawn(false, true);
        Program.Run("frames", "2");
        Assert.Equal(SpawnBehaviour.Spawned.Inactive, guard.GetComponent<SpawnBehaviour>().SpawnStatus);
        guard.GetComponent<SpawnBehaviour>().TriggerSpawn(true, true);
        Program.Run("move", "-5", "-6", "10");
        Launch.Until("Dying", 30);
        // Sixty frames after the death the killer is tinted: full red, with equal green and blue
        // below 0.8.
        Program.Run("frames", "60");
        var c = guard.GetComponent<SpriteRenderer>().color;
        Assert.True(c.r == 1 && c.g < 0.8f && c.g == c.b, "the killer does not turn red: " + c);
    }

    /// <summary>
    /// Eye at (0,-4.5) turned 90 degrees puts its beam child at local (0,7.5) on world (-7.5,-4.5).
    /// The 0.6 x 14 box then spans x -14.5 to -0.5 and y -4.8 to -4.2, so the player start at
    /// (-13,-6) is 1.5 below its axis.
    /// </summary>
    [Fact]
    public void LaserBeamChildHandsItsContactToItsEnemyWithHapticsAndTheDoorChildToItsGate()
    {
        Play(l =>
        {
            var eye = Enemy<RotatingEnemy>(l, "Eye", new Vector2(0, -4.5f));
            eye.speed = 0;
            eye.transform.rotation = Quaternion.Euler(0, 0, 90);           // looking left, along the start area
            var beam = Art("Beam", eye.transform, new Vector2(0, 7.5f));
            beam.AddComponent<BoxCollider2D>().size = new Vector2(0.6f, 14);
            beam.GetComponent<BoxCollider2D>().isTrigger = true;
            Scenes.Add<SpawnBehaviour>(beam).activeOnStart = SpawnBehaviour.activeStates.WhenSpawned;
            Scenes.Add<OnCollisionRemoteCallback>(beam);
            Scenes.Add<LaserHapticFeedback>(beam);
            eye.laserShotSettings.shootLaser = true;
            eye.laserShotSettings.laserShot = beam;
            Scenes.AddGate(l, new Vector2(13, 5), 0);
        });
        var beamObject = Running("Eye").transform.Find("Beam").gameObject;
        var haptics = TouchSense.instance;
        // Counts the earlier plays of haptic effect 103, so only new plays count.
        int played = haptics.PlayedEffects.Count(x => x == 103);
        bool seenOn = false, seenOff = false;
        int burnt = 0;
        Hold(1);
        for (int i = 0; i < 150; i++)                                   // 1.5 units beside the beam: in sight, untouched
        {
            Program.Run("frames", "1");
            // burnt counts the frames of the current shot, and a shot that ends must have lasted
            // at least 25. Haptics must play exactly while the beam is active. seenOff counts an
            // off frame only after the beam was seen on.
            if (!beamObject.activeSelf && burnt > 0) Assert.True(burnt >= 25, "a second shot cut the beam short: " + burnt);
            burnt = beamObject.activeSelf ? burnt + 1 : 0;
            Assert.Equal(beamObject.activeSelf, haptics.IsPlaying);
            seenOn |= beamObject.activeSelf;
            seenOff |= seenOn && !beamObject.activeSelf;
        }
        Assert.True(seenOn && seenOff, "the laser does not fire and stop");
        Assert.True(haptics.PlayedEffects.Count(x => x == 103) > played);
        Assert.Equal(GameState.Alive, MainScript.instance.GameState);
        // Moving into the beam at (-12,-4.5) kills the player, and the Eye is the killer.
        Program.Run("move", "-12", "-4.5", "10");
        Launch.Until("Dying", 120);
        Assert.True(Running("Eye").GetComponent<SpawnBehaviour>().iAmTheKiller);

        // Once alive again, the finger goes via (5,-6) to the gate at (13,5) and wins within 60
        // frames.
        Program.Run("release");
        Launch.Until("Alive");
        Hold(75);
        Program.Run("move", "5", "-6", "30");
        Program.Run("move", "13", "5", "30");
        Launch.Until("Winning", 60);
    }

    // Counts the exceptions logged from now on (as Unity logs those thrown in messages); the returned call ends the count and gives it.
    static Func<int> CountExceptions()
    {
        // Each call adds its own handler; until the returned function is called, it keeps
        // counting, even into later tests.
        int thrown = 0;
        Application.LogCallback count = (message, stack, type) => { if (type == LogType.Exception) thrown++; };
        Application.logMessageReceived += count;
        return () => { Application.logMessageReceived -= count; return thrown; };
    }

    // ---- level building (as a designer sets the inspector) ----

    static void Play(Action<Scenes.Level> build)
    {
        // Cleared before each level so Prefab makes a new holder instead of reusing one from an
        // earlier test.
        prefabs = null;
        Launch.Game(() => build(Scenes.AddLevel(1, "Enemies", new Vector2(-13, -6), Vector2.zero)));
        Program.Run("frames", "40");    // the enemies fade in (real time) while the game is paused
    }

    // Holds the finger on the dot for n frames (the game speed rises to 1 within a second).
    static void Hold(int frames)
    {
        // Assert.True on the result fails the test at once if touchdot gives false.
        Assert.True(Program.Run("touchdot"));
        Program.Run("frames", frames.ToString());
    }

    static void UntilGameTime(float t)
    {
        // Runs at most 900 single frames; if game time never reaches t it returns anyway, leaving
        // the next assertion to fail.
        for (int i = 0; i < 900 && MainScript.instance.CurrentGameTime < t; i++) Program.Run("frames", "1");
    }

    static void Near(Vector2 expected, Transform t, float tolerance = 0.15f)
    {
        Assert.True(Vector2.Distance(expected, t.position) < tolerance, t.name + " at " + t.position + ", not near " + expected);
    }

    // A patrol enemy at its first waypoint with its Waypoint children.
    static PatrolEnemy Patrol(Scenes.Level l, string name, params Vector2[] points)
    {
        // The enemy stands at the first point, and each Waypoint child is placed relative to it.
        // Points (-5,6) and (5,6) give children at local (0,0) and (10,0).
        var p = Enemy<PatrolEnemy>(l, name, points[0]);
        foreach (var point in points) Obj("Waypoint", p.transform, point - points[0]).tag = "Waypoint";
        return p;
    }

    // Degrees turned from angle a to angle b (-180..180).
    static float Turned(float a, float b)
    {
        // In C#, % keeps the sign of b - a, so 540 is added before the second % to bring the value
        // into 0..360. From 350 to 10: -340 + 540 = 200, minus 180 gives 20. From 10 to 350: 880 %
        // 360 = 160, minus 180 gives -20.
        return ((b - a) % 360 + 540) % 360 - 180;
    }

    static Shot[] Shots()
    {
        // Only shots under the running level's object count.
        return MainScript.instance.CurrentLevelObject.GetComponentsInChildren<Shot>();
    }

    static GameObject Running(string name)
    {
        // Fails the test at once, naming the object, if the running level has none of that name.
        var go = Scenes.InCurrentLevel(name);
        Assert.True(go, name + " not in the running level");
        return go;
    }

    static GameObject Obj(string name, Transform parent, Vector2 position)
    {
        var go = new GameObject(name);
        // A null parent leaves the object at the scene root, as with BounceHandler and Ball.
        if (parent) go.transform.parent = parent;
        go.transform.localPosition = position;
        go.transform.localRotation = Quaternion.identity;
        return go;
    }

    // A visible object: sprite renderer with a glowing material, as the enemy art has.
    static GameObject Art(string name, Transform parent, Vector2 position)
    {
        var go = Obj(name, parent, position);
        // A new material per object, named after it, with _GlowStrength set so the material has
        // that property.
        var m = new Material(Shader.Find("Sprites/Default")) { name = name };
        m.SetFloat("_GlowStrength", 0.5f);
        go.AddComponent<SpriteRenderer>().sharedMaterial = m;
        return go;
    }

    // A prefab asset: an active object under an inactive holder (Instantiate copies it active).
    static GameObject Prefab(string name)
    {
        // The holder is made once per Play and kept inactive, so objects under it stay inactive in
        // the hierarchy while their own active flag is on.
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
        // Speed 0 and a shot rotation speed of 0 keep the turret still, and no delay randomization
        // gives the same shot times on every run.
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
        // Art first, then a trigger circle of the given radius, a SpawnBehaviour active on start,
        // and the entry in the level's enemy list. The enemy script T comes last and is returned.
        var go = Art(name, l.Root.transform, position);
        go.AddComponent<CircleCollider2D>().radius = radius;
        go.GetComponent<CircleCollider2D>().isTrigger = true;
        Scenes.Add<SpawnBehaviour>(go).activeOnStart = SpawnBehaviour.activeStates.OnStart;
        l.Enemies.Add(go);
        return Scenes.Add<T>(go);
    }
}
