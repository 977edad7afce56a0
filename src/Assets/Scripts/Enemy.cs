/*
 * Base behaviour for hostile units. Each frame it may switch its colliders on or off by distance,
 * turn and fire a turret on a timer, brake when a raycast finds an obstacle ahead, die once a
 * linked switch is fully progressed, and fire a charged laser when the player is ahead. Start
 * builds the turret, glow and shot-preview objects, which Update, LateUpdate and Shoot then drive
 * through the shared lastShot timer. Derived enemies move and turn through Move, RotateTowards and
 * Rotate, all scaled by PlayerSpeedTime. PlayerSpeedTime combines switch progress, the obstacle
 * brake and, optionally, the player's speed. Die may sacrifice a child enemy first; otherwise it
 * fades this object out, destroys it and spawns the triggered units.
 */
using UnityEngine;
using UnityEngine.Audio;

using System.Collections;
using System.Collections.Generic;

public abstract class Enemy : MonoBehaviour {
    /// <summary>
    /// Seconds of game time the fade in DoDie takes at unit speed. With player-speed scaling on, a
    /// player speed of 10 keeps it at 0.1 s, and a speed of 20 halves it.
    /// </summary>
    const float deathDuration = 0.1f;
    const float rotationDelta = 0.1f;

    public ObstacleWatch obstacleWatch;

    /// <summary>
    /// Taken from Player.instance in Start unless already assigned, so DistanceToPlayer and aiming
    /// need Start to have run first.
    /// </summary>
    protected GameObject player;
    protected Player playerScript;
    public float speed = 5.0f;
    protected SpawnBehaviour mySpawnBehaviour;
    protected SpriteRenderer renderer2D;
    /// <summary>
    /// Collected in Start only when deactivateCollidersIfFarFromPlayer is set, so it stays null
    /// otherwise, and Update checks for that.
    /// </summary>
    private Collider2D[] colliders;
    public bool multiplicateSpeedWithPlayerSpeed = false;

    private GameObject turretShotPreview;
    private SpriteRenderer turretShotPreviewSR;

    protected bool visible = true;

    [HideInInspector]
    public GameObject turret;

    public GameObject turretGlow;
    public bool deactivateCollidersIfFarFromPlayer;
    /// <summary>
    /// Starts true to match colliders that begin enabled, so Update writes to the colliders only
    /// when the computed state changes.
    /// </summary>
    private bool colliderStateLastFrame = true;

    /// <summary>
    /// Zeroed while a laser burst runs so that Rotate produces no turn, and restored to 1 when the
    /// burst ends.
    /// </summary>
    private float rotationMultiplicator = 1;
    private bool obstacleUpfront = false;
    /// <summary>
    /// Moves toward 0 while an obstacle is ahead and toward 1 otherwise, at breakSpeed per second
    /// of game time, clamped to 0..1. PlayerSpeedTime multiplies by it, so the enemy brakes
    /// gradually rather than stopping in one frame.
    /// </summary>
    private float obstacleUpfrontMultiplicator = 1f;
    /// <summary>
    /// Keeps TestShootLaser from starting a second DoShootLaser while one is still running.
    /// </summary>
    private bool currentlyShootingLaser = false;
    public bool invincible;

    private float deathProgress;

    public GameObject deathEffect;
    public DeathSoundScape deathSoundScape;

    public enum DeathSoundScape
    {
        Regular,
        Boss,
        None
    }



    public SpawnBehaviour[] triggeredUnits;


    #region GameFeel
    private SpriteRenderer turretGlowRenderer2D;
    /// <summary>
    /// Game time since the last shot, scaled by PlayerSpeedTime. It starts at minus
    /// initialShotDelay and is capped at the current interval, and ScaleGlow reads it as charge
    /// progress.
    /// </summary>
    private float lastShot;
    /// <summary>
    /// Offset re-rolled in the range plus or minus delayRandomization after every shot and added to
    /// shotDelay. It is 0 before the first shot.
    /// </summary>
    private float shotRandomization;
    /// <summary>
    /// Target and start angles for Random aiming; RotateTurret interpolates between them during
    /// each interval.
    /// </summary>
    private float targetTurretRotation;
    private Quaternion originalRotation;
    #endregion
    public ShotOptions shotOptions = new ShotOptions();
    public LaserShots laserShotSettings;

    public Enemy[] dependingEnemies;

    /// <summary>
    /// Set by OnCollision when a screen border is touched; derived classes read them, and nothing
    /// in this class clears them.
    /// </summary>
    protected bool borderCollisionHorizontal, borderCollisionVertical;
    public float rotationOffset;
    /// <summary>
    /// While true, RotateTurret uses no rotation pause, so the turret can turn before its first
    /// shot.
    /// </summary>
    bool isFirstShot = true;
    public bool sacrificeChildrenFirst = true;
    public Switch switchLink;
    public Alarm triggeredAlarm;
    public SwitchInfluence switchInfluence;
    /// <summary>
    /// Sideways reach, in turret-local units, of the strip that InLineOfSight treats as in front of
    /// the turret.
    /// </summary>
    public float lineOfSightThickness = 2.0f;

    /// <summary>
    /// When false, touching the player never kills it, although the border flags are still set.
    /// </summary>
    public bool isLethal = true;

    protected enum BorderType { Vertical, Horizontal }

    [System.Serializable]
    public class ObstacleWatch
    {
        public bool stopIfObstacleUpfront = false;
        public float breakSpeed = 2.0f;
        public float obstacleSearchDistance = 2.0f;
        /// <summary>
        /// If left empty, ObstacleUpfront sets it to this transform on first use.
        /// </summary>
        public Transform obstacleSearchPivot;
    }

    [System.Serializable]
    public class ShotOptions
    {
        public bool isShooting;
        public bool applyParentRotation;
        public GameObject shotPrefab;
        /// <summary>
        /// How far a new shot is pushed along its own up axis, multiplied by the y scales of the
        /// turret and the enemy.
        /// </summary>
        public float shotOffsetMultiplicator = 2.0f;
        public float shotDelay = 0.5f;
        public float initialShotDelay = 0f;
        public float delayRandomization = 0.1f;

        /// <summary>
        /// In Aim mode, 0 snaps the turret to face the player and any other value turns it
        /// gradually. In DoNotAim mode it is a continuous spin rate.
        /// </summary>
        public float rotationSpeed = 5.0f;
        public bool affectTurretGlowScale = true;

        // time no rotation happens after shot
        public float shootRotationPause = 0.4f;

        public AimingType aimingType;

        // for fixed aiming: 270 = left; 90 = right , 180 = down, 360 = up
        public float initialRotation = 0.0f;

        public GameObject turretPrefab;
        public GameObject turretGlowPrefab;

        public bool affectTurretGlowTransparency = false;

        // if player is not in line of sight, turret won't shoot
        public bool onlyShootIfInLineOfSight;
        public SoundScape soundScape;
        public bool previewTurretShot = false;

        public enum SoundScape
        {
            Turret,
            Trap
        }
    }

    [System.Serializable]
    public class LaserShots
    {
        /// <summary>
        /// Enables TestShootLaser every frame; laserShot is also switched off in Start whether or
        /// not this is set.
        /// </summary>
        public bool shootLaser = false;

        // GUI fields
        public GameObject laserShot;
        public List<AdaptParticlesToGameSpeed> laserParticles;

        /// <summary>
        /// Seconds the glow ramps up before the beam appears, seconds the beam stays on, the peak
        /// glow value, and seconds the particles keep emitting afterwards.
        /// </summary>
        public float shotDelay = 0.4f;
        public float shotDuration = 0.5f;
        public float glowStrength = 1.5f;
        public float postBurnDuration= 0.3f;
    }

    [System.Serializable]
    public class SwitchInfluence
    {
        /// <summary>
        /// causeDeath kills the enemy when switch progress reaches exactly 1. influenceSpeed makes
        /// PlayerSpeedTime scale by that progress.
        /// </summary>
        public bool causeDeath;
        public bool triggerFollow;
        public bool influenceSpeed = true;
    }

    /// <summary>
    /// When set, switch progress is ignored until the z angle is within 0.1 degrees of a multiple
    /// of 45. A switched-off enemy therefore finishes turning to the next 45-degree step at full
    /// speed before it stops.
    /// </summary>
    public bool alwaysFinishRotation45 = false;

    #region Functionality
    /// <summary>
    /// Raised by Update only on the frame where ObstacleUpfront changes from false to true, not on
    /// every frame the obstacle stays in front.
    /// </summary>
    protected event Callback OnObstacleUpfront;
    /// <summary>
    /// Draws a one-unit line in the initial firing direction, computed as (-sin, cos) of the angle
    /// in degrees. For example, 0 gives (0, 1), straight up. The parent's z rotation is added only
    /// when the turret follows the parent.
    /// </summary>
    protected void OnDrawGizmos()
    {

        if (shotOptions.isShooting)
        {
            float rotation = shotOptions.initialRotation;
            if (shotOptions.applyParentRotation)
            {
                rotation += transform.rotation.eulerAngles.z;
            }

            Vector2 endPos = transform.position + new Vector3(-Mathf.Sin(rotation * Mathf.PI / 180.0f), Mathf.Cos(rotation * Mathf.PI / 180.0f));
            Gizmos.DrawLine(transform.position, endPos);

            // The wire sphere marks a shooter that has no sprite, which would otherwise show
            // nothing in the scene view.
            if (GetComponent<SpriteRenderer>().sprite == null)
            {
                Gizmos.DrawWireSphere(transform.position, 0.2f);
            }
        }

        if (obstacleWatch.stopIfObstacleUpfront && obstacleWatch.obstacleSearchPivot)
        {
            Gizmos.DrawLine(obstacleWatch.obstacleSearchPivot.position, (Vector2)obstacleWatch.obstacleSearchPivot.position + obstacleWatch.obstacleSearchPivot.Forward2D() * obstacleWatch.obstacleSearchDistance);
        }
    }

    /// <summary>
    /// Uses full 3D distance, which matches 2D distance because Start moves the enemy to z = 0.
    /// </summary>
    protected float DistanceToPlayer()
    {
        return Vector3.Distance(transform.position, player.transform.position);
    }

    protected void Start()
    {
        if(deactivateCollidersIfFarFromPlayer)
        {
            colliders = GetComponentsInChildren<Collider2D>();
        }
        // check Z position
        renderer2D = GetComponent<SpriteRenderer>();
        mySpawnBehaviour = GetComponent<SpawnBehaviour>();

        // Routes trigger entries from child colliders into this enemy's own OnTriggerEnter2D, so
        // hitting any part of it counts.
        OnCollisionRemoteCallback[] remoteCollisionDetections = GetComponentsInChildren<OnCollisionRemoteCallback>();

        foreach (OnCollisionRemoteCallback collisionDetection in remoteCollisionDetections)
        {
            Debug.Log("new callback registered");
            collisionDetection.OnTriggerEnter2DCallback += this.OnTriggerEnter2D;
        }

        // Casting to Vector2 and back drops z, placing the enemy at z = 0.
        if (transform.position.z != 0)
        {
            Utility.LogWarning("Enemy " + name + " is not placed at z = 0. Fixing now...");
            transform.position = (Vector2)transform.position;
        }

        // Map objects may lack a SpawnBehaviour without a warning. Code that uses
        // mySpawnBehaviour, such as DoShootLaser, needs one.
        if (!mySpawnBehaviour && !GetComponent<MapObject>())
        {
            Utility.LogWarning(gameObject.name + " has no SpawnBehaviour attached. Every enemy should have a Spawn Behaviour", gameObject);
        }

        if (!player)
        {
            player = Player.instance.gameObject;
            playerScript = Player.instance;
        }
        else
        {
            playerScript = player.GetComponent<Player>();
        }
        // An existing child named "Turret" is reused. Otherwise one is made from the prefab; it
        // starts fully transparent and is given the same name so later lookups find it.
        if (shotOptions.isShooting && !turret)
        {

            if (!transform.FindChild("Turret"))
            {
                if (shotOptions.turretPrefab)
                {
                    turret = Instantiate(shotOptions.turretPrefab, transform.position, Quaternion.identity) as GameObject;
                    turret.GetComponent<SpriteRenderer>().SetTransparency(0f);
                    // Parented to the enemy, the turret rotates with it. Parented to the enemy's
                    // own parent, it only shares the parent's movement and keeps its own rotation,
                    // and the Turret script keeps a reference to the enemy.
                    if (shotOptions.applyParentRotation)
                    {
                        turret.transform.parent = transform;
                    }

                    else
                    {
                        // this is a bit of a hack, but it sets the turret to be a sibling of its parent and thus not follow the rotation
                        Turret tScript = turret.GetComponent<Turret>();
                        tScript.parent = gameObject;
                        turret.transform.parent = transform.parent;
                        tScript.parent = gameObject;
                    }
                    // When the turret is a child of the enemy, this rotation is relative to the
                    // enemy; otherwise it is relative to the enemy's parent.
                    turret.transform.localRotation = Quaternion.Euler(new Vector3(0, 0, shotOptions.initialRotation));
                    turret.name = "Turret";
                }
                else
                {
                    Utility.LogWarning("No turret prefab defined for " + name);
                }
            }
            else
            {
                turret = transform.FindChild("Turret").gameObject;
            }


            if (shotOptions.turretGlowPrefab && !turretGlow)
            {
                turretGlow = Instantiate(shotOptions.turretGlowPrefab);
                turretGlow.GetComponent<SpriteRenderer>().SetTransparency(0f);
                turretGlow.transform.parent = turret.transform;
                turretGlow.transform.localPosition = Vector3.zero;
            }

            // The preview is a copy of the shot prefab with its collider, Shot, SpawnBehaviour and
            // trail objects removed, so it only shows where the next shot charges. It starts
            // invisible and ScaleGlow fades it in.
            if (shotOptions.previewTurretShot && !turretShotPreview)
            {
                turretShotPreview = Instantiate(shotOptions.shotPrefab);
                turretShotPreview.transform.SetParentAndLocalPosition(turret.transform);
                turretShotPreview.transform.localScale = shotOptions.shotPrefab.transform.localScale;
                Destroy(turretShotPreview.GetComponent<Collider2D>());
                Destroy(turretShotPreview.GetComponent<Shot>());
                Destroy(turretShotPreview.GetComponent<SpawnBehaviour>());
                foreach (var item in turretShotPreview.GetComponentsInChildren<TrailCreator>())
                {
                    Destroy(item.gameObject);
                }
                turretShotPreviewSR = turretShotPreview.GetComponent<SpriteRenderer>();
                turretShotPreviewSR.SetTransparency(0);

            }
        }

        // Random aiming needs a first target angle and start rotation before RotateTurret begins
        // interpolating.
        if (shotOptions.aimingType == AimingType.Random)
        {
            RandomShotDone();
        }
        // A negative start delays the first shot. For example, with shotDelay 0.5,
        // initialShotDelay 1 and a speed factor of 1, the first shot comes after 1.5 s.
        lastShot = -shotOptions.initialShotDelay;

        DisableLaserShot();
    }

    /// <summary>
    /// Hides the beam and stops its particles; DoShootLaser later reverses both.
    /// </summary>
    private void DisableLaserShot()
    {
        if (laserShotSettings.laserShot)
        {
            laserShotSettings.laserShot.SetActive(false);
            foreach (AdaptParticlesToGameSpeed apgs in laserShotSettings.laserParticles)
            {
                apgs.speedEmission = 0;
            }
        }
    }



    protected void Update()
    {
        // Skipped while the game speed is 0. Being within the distance of any one relevant object
        // is enough to enable the colliders, and they are written only when the state changes.
        if (deactivateCollidersIfFarFromPlayer && MainScript.instance.GameSpeed > 0)
        {
            bool colliderState = false;
            foreach (var rObject in Globals.instance.colliderRelevantObjects)
            {
                if (Vector3.Distance(rObject.transform.position, transform.position) < rObject.distance)
                {
                    colliderState = true;
                }
            }
            if (colliders != null && colliderState != colliderStateLastFrame)
            {
                foreach (var collider in colliders)
                {
                    if (collider != null) collider.enabled = colliderState;
                }
            }
            colliderStateLastFrame = colliderState;
        }
        #region Shooting
        if (shotOptions.isShooting)
        {
            RotateTurret();
            Shoot();
        }
        #endregion
        // Example: with breakSpeed 2, a clear path after a full stop brings the multiplier back
        // from 0 to 1 in 0.5 s of game time.
        if (obstacleWatch.stopIfObstacleUpfront)
        {
            bool lastState = obstacleUpfront;
            obstacleUpfront = ObstacleUpfront();

            if (!lastState && obstacleUpfront)
            {
                Utility.Trigger(OnObstacleUpfront);
            }

            obstacleUpfrontMultiplicator += obstacleWatch.breakSpeed * MainScript.instance.CurrentDeltaTime * (obstacleUpfront ? -1 : 1);
            obstacleUpfrontMultiplicator = Mathf.Clamp(obstacleUpfrontMultiplicator, 0f, 1f);
        }

        #region Switch
        SwitchTests();
        #endregion
        if (laserShotSettings.shootLaser)
        {
            TestShootLaser();
        }


    }
    /// <summary>
    /// Runs after Update, so the glow reflects the lastShot value that Shoot set in the same frame.
    /// </summary>
    private void LateUpdate()
    {
        if (shotOptions.isShooting)
        {
            ScaleGlow();
        }
    }
    /// <summary>
    /// Fires only when the player is both inside the turret's forward strip and within 30 degrees
    /// of the enemy's forward direction with no obstacle or portal between them.
    /// </summary>
    private void TestShootLaser()
    {
        if (!currentlyShootingLaser)
        {
            if (PlayerInLineOfSight() && PlayerInSpotlight(30.0f, 1000f))

            {
                currentlyShootingLaser = true;
                StartCoroutine(DoShootLaser());
            }
        }
    }

    /// <summary>
    /// The enemy stops turning, then its glow ramps on a per-instance material so the shared
    /// material stays unchanged. The beam is then shown with its particles, hidden after
    /// shotDuration, and the shared material is put back. After postBurnDuration the particles stop
    /// and turning resumes.
    /// </summary>
    private IEnumerator DoShootLaser()
    {
        rotationMultiplicator = 0;
        float oldGlowSetting = renderer2D.material.GetFloat("_GlowStrength");
        // The glow value is read before the switch, so the ramp starts from the shared material's
        // setting.
        if (Utility.State(GameState.Alive)) { renderer2D.material = mySpawnBehaviour.InstanceMaterial; }

        yield return StartCoroutine(Utility.ProgressOverGameTime(
                        delegate (float progress)
                        {
                            // otherwise material sharing will be destroyed
                            if (Utility.State(GameState.Alive))
                            {
                                renderer2D.material.SetFloat("_GlowStrength", Mathf.Lerp(oldGlowSetting, laserShotSettings.glowStrength, progress));
                            }
                        },
                        laserShotSettings.shotDelay));
        AudioManager.instance.PlaySound3DAndForget(SoundEvents.laserShot, laserShotSettings.laserShot.transform.position);
        laserShotSettings.laserShot.SetActive(true);
        laserShotSettings.laserShot.GetComponent<SpawnBehaviour>().TriggerSpawn(true, true, false);

        foreach (AdaptParticlesToGameSpeed apgs in laserShotSettings.laserParticles)
        {
            apgs.speedEmission = 1;
        }
        yield return StartCoroutine(Utility.DoWaitGameTime(laserShotSettings.shotDuration));

        // because beam is its own object it needs to check if the app is not quitting
        if (Utility.State(GameState.Alive))
        {
            laserShotSettings.laserShot.SetActive(false);
        }
        // same as before
        if (Utility.State(GameState.Alive))
        {
            renderer2D.ApplySharedMaterial();
        }
        yield return new WaitForSeconds(laserShotSettings.postBurnDuration);

        foreach (AdaptParticlesToGameSpeed apgs in laserShotSettings.laserParticles)
        {
            apgs.speedEmission = 0;
        }
        rotationMultiplicator = 1;
        currentlyShootingLaser = false;
    }

    /// <summary>
    /// Set at the start of DoDie. Die and SwitchTests check it so that the death sequence starts
    /// only once.
    /// </summary>
    public bool isDying
    {
        get;
        private set;
    }

    private void SwitchTests()
    {
        if (!switchLink) { return; }
        if (switchInfluence.causeDeath && switchLink.Progress == 1f)
        {
            if (!isDying)
            {
                Die();
            }
        }
    }

    /// <summary>
    /// Default answer for derived enemies that do not override it.
    /// </summary>
    public virtual bool IsFollowingPlayer()
    {
        return true;
    }

    /// <summary>
    /// With sacrificing on, only the first other Enemy found below this one is told to die, and
    /// this enemy survives that call. For example, an enemy with two child enemies dies on the
    /// third call. The break stops after one child, and invincible enemies ignore the call
    /// entirely.
    /// </summary>
    public void Die(bool killChildrenFirst = false, Vector3 origin = default(Vector3))
    {
        if (invincible)
        {
            return;
        }

        bool doSacrificeChildren = false;

        if (sacrificeChildrenFirst)
        {
            foreach (Enemy child in GetComponentsInChildren<Enemy>())
            {
                if (child == this)
                {
                    continue;
                }
                child.Die(killChildrenFirst, origin);
                doSacrificeChildren = true;

                Utility.Log("Killing child " + child.name);
                break;
            }
        }

        // Depending enemies are killed with default arguments, so their effects face the world
        // origin rather than this hit's origin.
        if (!doSacrificeChildren && !isDying)
        {
            foreach (Enemy enemy in dependingEnemies)
            {
                enemy.Die();
            }
            StartCoroutine(DoDie(origin));
        }
    }

    /// <summary>
    /// Plays the death sound for the chosen soundscape and spawns the effect. It then disables
    /// colliders so no further hits register, fades the SpawnBehaviour transparency to 0, destroys
    /// the object and triggers the linked spawns.
    /// </summary>
    private IEnumerator DoDie(Vector3 origin)
    {
        if (deathSoundScape == DeathSoundScape.Regular)
        {
            AudioManager.instance.PlaySound3D(SoundEvents.enemyDeath, transform.position);
        }
        else if (deathSoundScape == DeathSoundScape.Boss)
        {
            AudioManager.instance.PlaySound3D(SoundEvents.enemyDeathBoss, transform.position);
        }

        isDying = true;
        // effect
        if (!deathEffect)
        {
            // Falls back to the global effect when none is set here; the assignment also stores it
            // on this enemy.
            deathEffect = Globals.instance.deathEffect;
        }
        if (deathEffect)
        {
            GameObject effect = Instantiate(deathEffect, transform.position, Quaternion.identity) as GameObject;
            // Looks toward the origin and then flips 180 degrees, so the effect points away from
            // where the kill came from. The level object owns it, and it is destroyed after 5 s.
            effect.transform.LookAt(origin);
            effect.transform.Rotate(new Vector3(180, 0, 0), Space.Self);
            effect.transform.parent = MainScript.instance.CurrentLevelObject.transform;
            Destroy(effect, 5.0f);
        }

        foreach (Collider2D c in GetComponentsInChildren<Collider2D>())
        {
            c.enabled = false;
        }

        // Example: a player speed of 20 gives 20 / 10 = 2, so the fade finishes in 0.05 s of game
        // time.
        float playerDependingSpeed = multiplicateSpeedWithPlayerSpeed ? (Player.instance.SmoothSpeed.magnitude / playerSpeedTimeDivision) : 1.0f;

        // Each frame adds deltaTime × speed / deathDuration to t, so at unit speed t reaches 1
        // after 0.1 s of game time.
        for (float t = 0; t < 1; t += MainScript.instance.CurrentDeltaTime * playerDependingSpeed / deathDuration)
        {
            deathProgress = Mathf.Min(1, t);
            GetComponent<SpawnBehaviour>().transparencyMultiplicator = 1 - deathProgress;
            yield return null;
        }

        // Unity performs Destroy at the end of the frame, so the triggered spawns below still run
        // in this step.
        Destroy(gameObject);

        if (triggeredUnits != null)
        {
            foreach (SpawnBehaviour sb in triggeredUnits)
            {
                if (sb)
                {
                    sb.TriggerSpawn();
                }
            }
        }
    }

    /// <summary>
    /// Progress is lastShot divided by the current interval, with negatives raised to 0. For
    /// example, with shotDelay 0.5, randomization 0.1 and lastShot 0.3, progress is 0.5. Shoot caps
    /// lastShot at the interval, so the glow is at full size while a shot waits.
    /// </summary>
    private void ScaleGlow()
    {

        float shotInterval = 0;
        shotInterval = shotOptions.shotDelay + shotRandomization;

        float progress = 0;
        if (shotInterval != 0)
        {
            progress = lastShot / shotInterval;
        }

        progress = Mathf.Max(0, progress);

        if (turretGlow && shotOptions.affectTurretGlowScale)
        {
            turretGlow.transform.localScale = new Vector3(progress, progress);
        }

        if (shotOptions.previewTurretShot)
        {
            // Multiplying by the enemy's own transparency makes the preview and glow fade along
            // with the enemy during spawn or death.
            turretShotPreviewSR.SetTransparency(progress * renderer2D.GetTransparency());
        }
        if (turretGlow && shotOptions.affectTurretGlowTransparency)
        {
            if (!turretGlowRenderer2D)
            {
                turretGlowRenderer2D = turretGlow.GetComponent<SpriteRenderer>();
            }
            turretGlowRenderer2D.SetTransparency(progress * renderer2D.GetTransparency());
        }
    }

    /// <summary>
    /// No turning happens until lastShot passes the pause that follows each shot; before the first
    /// shot the pause is 0.
    /// </summary>
    public void RotateTurret()
    {
        float pauseDuration = isFirstShot ? 0.0f : shotOptions.shootRotationPause;
        if (shotOptions.isShooting && lastShot > pauseDuration)
        {
            if (shotOptions.aimingType == AimingType.Aim && turret)
            {
                if (shotOptions.rotationSpeed == 0)
                {
                    turret.transform.LookAt2D(player.transform.position);
                }
                else
                {
                    turret.transform.LookAt2D(player.transform.position, shotOptions.rotationSpeed * MainScript.instance.GameSpeed);
                }
            }
            else if (shotOptions.aimingType == AimingType.Random)
            {
                // Interpolates over the part of the interval left after the pause. For example,
                // with shotDelay 0.5 and pause 0.4, lastShot 0.45 gives 0.5. Quaternion.Lerp
                // clamps the result to the range 0..1.
                float progress = (lastShot - pauseDuration) / (shotOptions.shotDelay - pauseDuration);
                turret.transform.localRotation = Quaternion.Lerp(originalRotation, Quaternion.Euler(new Vector3(0, 0, targetTurretRotation)), progress);


            }
            else if (shotOptions.aimingType == AimingType.DoNotAim)
            {
                // When player-speed scaling is on, the factor of 10 cancels the division inside
                // PlayerSpeedTime, giving rotationSpeed × player speed degrees per second. Without
                // that scaling, the turret turns ten times faster than rotationSpeed.
                turret.transform.Rotate(new Vector3(0, 0, shotOptions.rotationSpeed *
                    MainScript.instance.CurrentDeltaTime *
                    PlayerSpeedTime *
                    playerSpeedTimeDivision));

            }
        }
    }

    /// <summary>
    /// Records the turret's current rotation as the start and picks a new target between 0 and 360
    /// degrees for the next interval.
    /// </summary>
    void RandomShotDone()
    {
        targetTurretRotation = Random.Range(0f, 360f);
        originalRotation = turret.transform.localRotation;
    }

    /// <summary>
    /// Works in the turret's local space, or the enemy's if there is none. The point must be ahead
    /// on local +y and within lineOfSightThickness to either side. For example, with thickness 2,
    /// (1.5, 3) is inside and (-2.5, 3) or (0, -1) is not.
    /// </summary>
    bool InLineOfSight(Vector2 pos)
    {
        Vector3 relativePosition;
        if (turret)
        {
            relativePosition = turret.transform.InverseTransformPoint(pos);
        }
        else
        {
            relativePosition = transform.InverseTransformPoint(pos);
        }

        return relativePosition.y > 0 && Mathf.Abs(relativePosition.x) < lineOfSightThickness;
    }

    /// <summary>
    /// The angle test comes first. The raycast then looks only at obstacle and portal layers and
    /// stops at the player's distance, so anything hit lies between the enemy and the player.
    /// </summary>
    protected bool PlayerInSpotlight(float sightAngle, float maxDistance)
    {
        Vector2 dirToPlayer = (Vector2)Player.instance.transform.position - (Vector2)transform.position;
        float angleToPlayer = Vector2.Angle(transform.Forward2D(), dirToPlayer);
        if (angleToPlayer >= sightAngle)
        {
            return false;
        }

        int obstacleLayerMask = 1 << Layer.Get(Layers.Obstacle);
        int portalLayerMask = 1 << Layer.Get(Layers.Portal);
        int layerMask = obstacleLayerMask | portalLayerMask;

        float distanceToPlayer = DistanceToPlayer();
        RaycastHit2D hit = Physics2D.Raycast(transform.position, dirToPlayer.normalized, distanceToPlayer, layerMask);

        return !hit && distanceToPlayer <= maxDistance;
    }

    protected bool PlayerInLineOfSight()
    {
        return InLineOfSight(Player.instance.transform.position);
    }

    /// <summary>
    /// Casts forward from the pivot for obstacleSearchDistance. Hits on colliders whose name
    /// contains "ScreenBorder" are ignored, and any other hit converts to true.
    /// </summary>
    protected bool ObstacleUpfront()
    {
        int obstacleLayerMask = 1 << Layer.Get(Layers.Obstacle);
        int portalLayerMask = 1 << Layer.Get(Layers.Portal);
        int layerMask = obstacleLayerMask | portalLayerMask;

        if (!obstacleWatch.obstacleSearchPivot)
        {
            obstacleWatch.obstacleSearchPivot = transform;
        }

        RaycastHit2D hit = Physics2D.Raycast(obstacleWatch.obstacleSearchPivot.position, obstacleWatch.obstacleSearchPivot.Forward2D(), obstacleWatch.obstacleSearchDistance, layerMask);

        if (hit && hit.collider.name.Contains("ScreenBorder"))
        {
            return false;
        }

        return hit;
    }

    /// <summary>
    /// Advances the timer, and once it reaches the interval, caps it there. If the player is out of
    /// line of sight or the game is paused, the cap holds the charge until a shot can fire.
    /// </summary>
    public void Shoot()
    {
        lastShot += MainScript.instance.CurrentDeltaTime * PlayerSpeedTime;

        if (lastShot >= shotOptions.shotDelay + shotRandomization)
        {
            lastShot = (shotOptions.shotDelay + shotRandomization);
            bool doShoot = !shotOptions.onlyShootIfInLineOfSight || PlayerInLineOfSight();

            if (doShoot && MainScript.instance.GameSpeed != 0)
            {
                // The shot spawns at the enemy, takes the turret's rotation, and is pushed along
                // its own up axis. For example, turret y scale 1 × enemy y scale 1 × multiplier 2
                // gives 2 units.
                GameObject newShot = Instantiate(shotOptions.shotPrefab, transform.position, Quaternion.identity) as GameObject;
                HapticFeedback.Shot();
                string soundEvent = SoundEvents.turretShoot;
                if (shotOptions.soundScape == ShotOptions.SoundScape.Trap)
                {
                    soundEvent = SoundEvents.trapShoot;
                    HapticFeedback.TriggerTrap();
                }
                AudioManager.instance.PlaySound3DAndForget(soundEvent, transform.position);
                if (newShot.GetComponent<SpawnBehaviour>()) { newShot.GetComponent<SpawnBehaviour>().TriggerSpawn(); }
                newShot.transform.parent = MainScript.instance.CurrentLevelObject.transform;

                if (shotOptions.aimingType == AimingType.Aim || shotOptions.aimingType == AimingType.DoNotAim)
                {
                    newShot.transform.rotation = turret.transform.rotation;
                }
                else if (shotOptions.aimingType == AimingType.Random)
                {
                    newShot.transform.rotation = turret.transform.rotation;
                }
                newShot.transform.Translate(new Vector3(0, turret.transform.localScale.y * transform.localScale.y * shotOptions.shotOffsetMultiplicator, 0));
                isFirstShot = false;

                #region Make different shots
                if (shotOptions.aimingType == AimingType.Random)
                {
                    RandomShotDone();
                }
                #endregion

                // Resetting the timer starts both the rotation pause and the next glow charge; a
                // new random offset sets the next interval.
                lastShot = 0;
                shotRandomization = Random.Range(-shotOptions.delayRandomization, shotOptions.delayRandomization);

                Shot shotScript = newShot.GetComponent<Shot>();
                if (shotScript)
                {
                    shotScript.multiplicateSpeedWithPlayerSpeed = multiplicateSpeedWithPlayerSpeed;
                }
            }
        }
    }
    /// <summary>
    /// Kills happen only in the Alive state and only while isLethal is set.
    /// </summary>
    private bool KillingConditionFulfilled()
    {
        return Utility.State(GameState.Alive) && isLethal;
    }

    public void OnCollisionEnter2D(Collision2D other)
    {
        OnCollision(other.gameObject);
    }

    void OnTriggerEnter2D(Collider2D other)
    {

        OnCollision(other.gameObject);
    }

    /// <summary>
    /// Ignored outside the game. Touching the player marks this SpawnBehaviour as the killer before
    /// killing the player. Touching a screen border by its exact name sets the matching border flag
    /// and marks the enemy invisible.
    /// </summary>
    public void OnCollision(GameObject other, Vector3 playerCollisionPosition = default(Vector3))
    {
        if (!MainScript.instance.InGame) { return; }
        if (other.tag == "Player" && KillingConditionFulfilled())
        {
            if (mySpawnBehaviour) { mySpawnBehaviour.iAmTheKiller = true; }
            playerScript.Kill(playerCollisionPosition);
        }
        if (other.name == "verticalScreenBorder")
        {
            borderCollisionVertical = true;
            visible = false;
        }
        if (other.name == "horizontalScreenBorder")
        {
            borderCollisionHorizontal = true;
            visible = false;
        }
    }

    /// <summary>
    /// Leaving either border restores visibility but leaves the border flags set.
    /// </summary>
    void OnTriggerExit2D(Collider2D other)
    {
        if (other.gameObject.name == "verticalScreenBorder" || other.gameObject.name == "horizontalScreenBorder")
        {
            visible = true;
        }
    }

    /// <summary>
    /// Counts as visible only when the viewport position is strictly between 0 and 1 on both axes,
    /// so a position exactly on the screen edge counts as not visible.
    /// </summary>
    protected void CheckVisibility()
    {
        Vector3 viewPos;
        viewPos = MainScript.instance.mainCam.WorldToViewportPoint(transform.position);
        if (viewPos.x < 1 && viewPos.x > 0 && viewPos.y < 1 && viewPos.y > 0)
        {
            visible = true;
        }
        else
        {
            visible = false;
        }
    }

    protected void Move(Vector3 direction, Space space = Space.World)
    {
        Move(direction, speed, space);
    }

    /// <summary>
    /// Multiplies by the full player speed, without the division by 10 that PlayerSpeedTime uses.
    /// Nothing moves when speed or delta time is 0. The rotation offset is removed for the
    /// translation and then restored, so Space.Self moves follow the facing without the offset.
    /// </summary>
    protected void Move(Vector3 direction, float currentSpeed, Space space = Space.World)
    {

        if (multiplicateSpeedWithPlayerSpeed)
        {
            currentSpeed *= Player.instance.SmoothSpeed.magnitude;
        }

        if (currentSpeed * MainScript.instance.CurrentDeltaTime == 0)
        {
            return;
        }
        ApplyInverseRotationOffset();
        transform.Translate(direction.normalized * currentSpeed * MainScript.instance.CurrentDeltaTime, space);
        ApplyRotationOffset();

    }

    void ApplyInverseRotationOffset()
    {
        transform.Rotate(new Vector3(0, 0, -rotationOffset));
    }

    void ApplyRotationOffset()
    {
        transform.Rotate(new Vector3(0, 0, rotationOffset));
    }

    /// <summary>
    /// Faces the target and then adds the offset, so the sprite's drawn facing lines up with its
    /// rotationOffset.
    /// </summary>
    protected void RotateTowardsImmediately(Vector3 targetDir, Space space = Space.World)
    {
        transform.LookAt2D(transform.position + targetDir, space);
        ApplyRotationOffset();
    }

    /// <summary>
    /// Direction sign carried between frames by RotateTowardsLerped.
    /// </summary>
    float lastSign = 1;

    /// <summary>
    /// Example: switch progress 0.5 with influenceSpeed set, obstacle multiplier 0.8 and player
    /// speed 20 gives 20 / 10 × 0.4 = 0.8. Without player-speed scaling the same case gives 0.4.
    /// </summary>
    protected float PlayerSpeedTime
    {
        get
        {
            float speedMultiplicator = 1;

            if (!alwaysFinishRotation45 || (transform.localRotation.eulerAngles.z % 45 < 0.1f ||
                transform.localRotation.eulerAngles.z % 45 > 44.9f))
            {
                speedMultiplicator = switchLink != null && switchInfluence.influenceSpeed ? switchLink.Progress : 1;
            }

            if (obstacleWatch.stopIfObstacleUpfront)
            {
                speedMultiplicator *= obstacleUpfrontMultiplicator;
            }

            if (!multiplicateSpeedWithPlayerSpeed) return speedMultiplicator;
            return (Player.instance.SmoothSpeed.magnitude / playerSpeedTimeDivision * speedMultiplicator);
        }
    }

    public const float playerSpeedTimeDivision = 10f;
    /// <summary>
    /// The step in degrees is rotationSpeed × delta time × PlayerSpeedTime. The lerped path needs
    /// fixedVelocity and a nonzero lerpSpeed, and the plain path skips a zero step. The offset is
    /// removed and then restored around both paths, and the step is returned to the caller.
    /// </summary>
    protected float RotateTowards(float rotationSpeed, Vector2 targetDir, bool fixedVelocity = false, float lerpSpeed = 0)
    {
        ApplyInverseRotationOffset();
        float rot = rotationSpeed * MainScript.instance.CurrentDeltaTime * PlayerSpeedTime;
        if (fixedVelocity && lerpSpeed != 0)
        {
            lastSign = transform.RotateTowardsLerped(targetDir, rot, lastSign, lerpSpeed);
        }
        else
        {
            if (rot != 0)
            {
                transform.rotation = transform.Forward2D().RotateTowards(targetDir, rot, fixedVelocity);
            }
        }
        ApplyRotationOffset();
        return rot;
    }

    /// <summary>
    /// Example: angle 9, delta time 0.02 and PlayerSpeedTime 1 give 0.18 × 10 = 1.8 degrees. During
    /// a laser burst rotationMultiplicator is 0, so the enemy does not turn.
    /// </summary>
    protected void Rotate(float angle)
    {
        float rot = angle * PlayerSpeedTime * MainScript.instance.CurrentDeltaTime * rotationMultiplicator;
        transform.Rotate(new Vector3(0, 0, rot * playerSpeedTimeDivision));
    }

    #endregion
}
