/*
 * A Unity enemy that checks each frame whether its attack conditions hold: distance, a
 * line-of-sight cone, player speed, or a fully progressed switch link. After an optional wake-up
 * delay it turns toward the player and moves along its local up axis. The wakeState property
 * drives glow colours and a proximity sound for the witch soundscape, while
 * ShowWitchWakeupParticles and ResetWakeUpEffect create and tear down the wake-up particles and
 * sound. AttackForever clears the gating flags so every later frame passes the checks. With
 * exploding set, time spent following grows an object and ends in Explode.
 */
using UnityEngine;
using DarkTonic.MasterAudio;
using System.Collections;
using System;

public class FollowEnemy : Enemy {
  /// <summary>
  /// When false, RegisterForce returns early, so this enemy is never added to RepellingForces.
  /// </summary>
  public bool repelsOtherEnemies = true;
  [Serializable]
  public class EnemyOptions {
    public bool onlyAttackIfCloseToPlayer = false;
    public bool onlyAttackIfPlayerInLineOfSight = false;
    /// <summary>
    /// The gizmo treats this as the cone's half-angle in degrees.
    /// </summary>
    public float lineOfSightRadius = 30;
    public float lineOfSightMaxDistance = 20;
    public bool attackForeverOncePlayerIsClose = true;
    public bool attackForeverOncePlayerIsInInnerCircle = true;
    public bool onlyLoseInterestWhenPlayerTooFarAway = true;
    public float innerCircleGlowSpeedMultiplicator = 2.0f;
    /// <summary>
    /// Seconds that timeSinceWakeup must build up before chasing starts; with 0 the chase begins on
    /// the first triggered frame.
    /// </summary>
    public float waitTimeBeforeStartingToAttack = 0.0f;
    public float maxAttackDistance = 5.0f;
    public float maxAttackDistanceInnerCircle = 3.0f;
    public bool pingOnStartFollow = false;
    public AnimationCurve startFollowPingCurve;
    public AnimationCurve startFollowPingGlowCurve;
    public float startFollowPingDuration = 0.5f;
    public bool pulsateOnWakeUp = true;
    public bool onlyAttackIfPlayerTooFast = false;
    public float minAttackSpeed = 5.0f;
    /// <summary>
    /// Lower speed threshold used once timeSinceWakeup is above zero, so a slightly slower player
    /// is not released at once; OnValidate keeps it at or below minAttackSpeed.
    /// </summary>
    public float maxAttackReleaseSpeed = 1.0f;
    /// <summary>
    /// Player speed above this switches to attack-forever mode, and it also scales the
    /// warning-colour blend in Update.
    /// </summary>
    public float minAttackForeverSpeed = 30.0f;
    public GameObject wakeupEffect;
    public GameObject attackStartEffect;

    public bool exploding;
    public GameObject explosion;
    /// <summary>
    /// Following time, scaled by PlayerSpeedTime, after which Explode runs; it is also the divisor
    /// for the grow-curve input.
    /// </summary>
    public float explodeCounter = 3.0f;
    public float explosionStrength;
    public AnimationCurve explosionGrowCurve;
    public GameObject growingObject;
    public bool triggerSpecialEffectsOnGrowth;
    public bool pulsateOnFollow = true;
  }

  public EnemyOptions enemyOptions = new EnemyOptions ();

  public float rotateSpeed;
  public bool fixedRotationSpeed;
  public float lerpVelocity;

  Color warningColor = new Color (1, 0, 0);
  Color initialColor;
  /// <summary>
  /// Builds up CurrentDeltaTime * PlayerSpeedTime while chasing and is reset to 0 whenever the
  /// conditions fail.
  /// </summary>
  float timeFollowing;
  /// <summary>
  /// Previous frame's timeFollowing, compared to tell whether growth is still going on.
  /// </summary>
  float lastTimeFollowing;

  Vector3 initialLocalSizeGrowingObject;
  bool _followingPlayer;
  bool forcesRegistered;

  ParticleSystem witchWakeupParticles;
  PlaySoundResult wakeUpAudioSound;
  /// <summary>
  /// 0 means no wake-up sound, 1 the first wake-up sound and 2 the full wake-up sound.
  /// </summary>
  int wakeUpAudioSoundId;
  SpecialEffects growthSpecialEffect;

  public event Callback OnStartFollowPlayer;

  #region Start

  /// <summary>
  /// Start is called directly so its setup runs before the rest of Awake.
  /// </summary>
  void Awake() {
    Start ();
    // The original glow colour is kept only in speed-gated mode, because that is the only mode
    // whose Update colour blend reads it.
    if (enemyOptions.onlyAttackIfPlayerTooFast)
      initialColor = renderer2D.material.GetColor ("_GlowColor");

    // With no growingObject assigned, the enemy grows itself.
    if (!enemyOptions.growingObject)
      enemyOptions.growingObject = gameObject;

    initialLocalSizeGrowingObject = enemyOptions.growingObject.transform.localScale;
    growthSpecialEffect = enemyOptions.growingObject.GetComponent<SpecialEffects> ();
    if (growthSpecialEffect) {
      growthSpecialEffect.multiplicateSpeedWithPlayerSpeed = multiplicateSpeedWithPlayerSpeed;
    }
    
    // Gated enemies skip this here and register only once they start chasing in Update.
    if (!enemyOptions.onlyAttackIfCloseToPlayer && !enemyOptions.onlyAttackIfPlayerTooFast) {
      RegisterForce ();
    }
    
    mySpawnBehaviour.SetGlow (false);
  }
  #endregion

  #region Properties

  bool FollowingPlayer {
    get {
      return _followingPlayer;
    }
    // The alarm fires only on a false-to-true change, not on every frame that sets true.
    set {
      if (value != _followingPlayer) {
        if (value == true) {
          if (triggeredAlarm)
            triggeredAlarm.Trigger (gameObject);
        }
      }
      _followingPlayer = value;
    }
  }

  public override bool IsFollowingPlayer() {
    return FollowingPlayer;
  }

  /// <summary>
  /// A stationary enemy never registers repelling forces and never pulses its glow while following.
  /// </summary>
  bool Stationary {
    get {
      return rotateSpeed == 0 && speed == 0;
    }
  }
  
  #endregion
	
  #region Force Registration

  void RegisterForce() {
    if (Stationary || !repelsOtherEnemies)
      return;
 
    // The flag makes repeated calls from Update register only once.
    if (!forcesRegistered) {
      forcesRegistered = true;
      RepellingForces.instance.Register (gameObject);
    }
  }

  void UnRegisterForce() {
    if (forcesRegistered) {
      forcesRegistered = false;
      RepellingForces.instance.UnRegister (gameObject);
    }
  }

  #endregion
	
  #region Gizmos

  void OnDrawGizmos() {
    if (enemyOptions.onlyAttackIfCloseToPlayer) {
      Gizmos.color = Color.yellow;
      Gizmos.DrawWireSphere (transform.position, enemyOptions.maxAttackDistance);
      Gizmos.color = Color.red;
      Gizmos.DrawWireSphere (transform.position, enemyOptions.maxAttackDistanceInnerCircle);
    }

    if (enemyOptions.onlyAttackIfPlayerInLineOfSight) {
      // Draws the cone edges at lineOfSightMaxDistance along local up; for example, 30 degrees and
      // 20 units give x = ±20·tan30° ≈ ±11.5.
      Gizmos.DrawLine (transform.position, transform.TransformPoint (new Vector3 (-enemyOptions.lineOfSightMaxDistance * Mathf.Tan (enemyOptions.lineOfSightRadius * Mathf.Deg2Rad), enemyOptions.lineOfSightMaxDistance, 0)));
      Gizmos.DrawLine (transform.position, transform.TransformPoint (new Vector3 (enemyOptions.lineOfSightMaxDistance * Mathf.Tan (enemyOptions.lineOfSightRadius * Mathf.Deg2Rad), enemyOptions.lineOfSightMaxDistance, 0f)));
    }

    base.OnDrawGizmos();
  }
  #endregion

  #region Destroy

  void OnDestroy() {
    // The particles are parented to this object's parent, not to this object, so they must be
    // destroyed here.
    if (witchWakeupParticles)
      Destroy (witchWakeupParticles.gameObject);
    StopWakeUpSound ();
  }
  #endregion

  #region Wakeup Effect

  /// <summary>
  /// Runs on every frame of the wait phase; once attackingForever is set, the state moves on to
  /// FullyAwake with a faster glow.
  /// </summary>
  void ShowWakeUpEffect() {
    ShowWitchWakeupParticles (true);
    wakeState = WakeState.Disturbed;

    if (attackingForever) {
      mySpawnBehaviour.renderBehaviour.glowSpeedMultiplicator = enemyOptions.innerCircleGlowSpeedMultiplicator;
      wakeState = WakeState.FullyAwake;
    }

    mySpawnBehaviour.SetGlow (enemyOptions.pulsateOnWakeUp);
  }

  void ResetWakeUpEffect() {
    wakeState = WakeState.Sleeping;
    mySpawnBehaviour.SetGlow (false);
    ShowWitchWakeupParticles (false);
    StopWakeUpSound ();
  }
  
  /// <summary>
  /// Waits the attack delay, then hides the wake-up particles.
  /// </summary>
  IEnumerator DoHideWitchWakeupParticlesAfterTime() {
    yield return new WaitForSeconds (enemyOptions.waitTimeBeforeStartingToAttack);
    ShowWitchWakeupParticles (false);
  }
 
  void ShowWitchWakeupParticles(bool value) {
    if (value) {
      // Particles are created once; after that only their emission is turned back on, and haptics
      // fire only when they become visible again.
      if (!witchWakeupParticles) {
        GameObject p = (GameObject)Instantiate (enemyOptions.wakeupEffect, transform.position, Quaternion.identity);
        witchWakeupParticles = p.GetComponent<ParticleSystem> ();
        p.transform.parent = transform.parent;
        HapticFeedback.WitchWakeUp ();
      } else if (!witchWakeupParticles.emission.enabled) {
        var em = witchWakeupParticles.emission;
        em.enabled = true;
        HapticFeedback.WitchWakeUp ();
      }

      if (soundScape == Soundscape.Witch) {
        // The sounds escalate from 0 to 1 (wake-up) to 2 (full wake-up, after stopping sound 1);
        // each step plays only once until StopWakeUpSound resets the id.
        if (attackingForever && wakeUpAudioSoundId < 2) {
          if (wakeUpAudioSoundId == 1) {
            wakeUpAudioSound.ActingVariation.Stop (false);
          }
          wakeUpAudioSound = AudioManager.instance.PlaySound3D (SoundEvents.witchFullyWakeUp, transform.position);
          wakeUpAudioSoundId = 2;
        } else if (wakeUpAudioSoundId == 0) {
          wakeUpAudioSound = AudioManager.instance.PlaySound3D (SoundEvents.witchWakeUp, transform.position);
          wakeUpAudioSoundId = 1;
        }
      }
    } else {
      if (witchWakeupParticles) {
        var em = witchWakeupParticles.emission;
        em.enabled = false;
        // The delayed destroy lets live particles fade, and nulling the field makes the next show
        // build a fresh system.
        Destroy ((witchWakeupParticles).gameObject, 5);
        witchWakeupParticles = null;
      }
    }
  }

  void ShowAttackStartEffect() {
    if (enemyOptions.attackStartEffect) {
      Instantiate (enemyOptions.attackStartEffect, transform.position, Quaternion.identity);
    }
  }
  #endregion

  #region OnValidate

  /// <summary>
  /// Keeps the inner circle within the outer one, the forever speed at or above minAttackSpeed, and
  /// the release speed at or below it; for example, minAttackSpeed 5 with a release speed of 8 is
  /// clamped to 5.
  /// </summary>
  void OnValidate() {
    if (enemyOptions.maxAttackDistanceInnerCircle > enemyOptions.maxAttackDistance)
      enemyOptions.maxAttackDistanceInnerCircle = enemyOptions.maxAttackDistance;
    if (enemyOptions.minAttackForeverSpeed < enemyOptions.minAttackSpeed) {
      enemyOptions.minAttackForeverSpeed = enemyOptions.minAttackSpeed;
    }
    if (enemyOptions.maxAttackReleaseSpeed > enemyOptions.minAttackSpeed) {
      enemyOptions.maxAttackReleaseSpeed = enemyOptions.minAttackSpeed;
    }
  }
  #endregion

  #region Forevermode

  /// <summary>
  /// Only gated enemies are tested, and any one condition is enough; because
  /// attackForeverOncePlayerIsClose defaults to true, any call usually triggers. Passing true after
  /// the wait lets the inner-circle flag alone be enough.
  /// </summary>
  void TestIfAttackForeverWhenAwake (bool wakeupProcessCompleted = false) {
    // special attack forever mode
    if (enemyOptions.onlyAttackIfCloseToPlayer || enemyOptions.onlyAttackIfPlayerTooFast || enemyOptions.onlyAttackIfPlayerInLineOfSight) {
      if (
	enemyOptions.attackForeverOncePlayerIsClose || 
	(enemyOptions.attackForeverOncePlayerIsInInnerCircle && (DistanceToPlayer () < enemyOptions.maxAttackDistanceInnerCircle || wakeupProcessCompleted)) || 
	enemyOptions.onlyAttackIfPlayerInLineOfSight ||
	Player.instance.SmoothSpeed.magnitude > enemyOptions.minAttackForeverSpeed
      ) {
        AttackForever ();
      }
    }
  }

  /// <summary>
  /// With all three gating flags cleared, Update's checks always pass and later tests skip the
  /// block, so this path runs at most once.
  /// </summary>
  void AttackForever() {
    ShowAttackStartEffect ();
    enemyOptions.onlyAttackIfCloseToPlayer = false;
    enemyOptions.onlyAttackIfPlayerTooFast = false;
    enemyOptions.onlyAttackIfPlayerInLineOfSight = false;
    attackingForever = true;
  }
  #endregion

  #region Enemy Wake Up Sound

  void StopWakeUpSound() {
    if (wakeUpAudioSound != null && wakeUpAudioSound.ActingVariation != null) {
      // Resetting the id to 0 makes the next wake-up start again from the first sound.
      wakeUpAudioSound.ActingVariation.Stop (false);
      wakeUpAudioSound = null;
      wakeUpAudioSoundId = 0;
    }
  }
  #endregion

  #region Sounds

  public enum Soundscape {
    None,
    Witch,
    PatrolFollowEnemy,
    Children, 
    Horn
  }
  #endregion
  #region Wake State
  /// <summary>
  /// The order runs from Sleeping through Disturbed (waiting) and FullyAwake (attack forever) to
  /// Chasing.
  /// </summary>
  enum WakeState {
    Sleeping,
    Disturbed,
    FullyAwake,
    Chasing
  }

  WakeState _wakeState;

  WakeState wakeState {
    get {
      return _wakeState;
    }
    set {
      // Acts only on a real change. Witch enemies need a SimpleProximityBasedSound component,
      // which plays only while the enemy sleeps, and the glow goes from yellow to warning red to
      // red.
      if (value != _wakeState) {
        _wakeState = value;
        if (soundScape == Soundscape.Witch) {
          SimpleProximityBasedSound b = GetComponent<SimpleProximityBasedSound> ();
          if (_wakeState == WakeState.Sleeping)
            b.multiplicator = 1;
          else
            b.multiplicator = 0;

          if (value == WakeState.Disturbed) {
            renderer2D.material.SetColor ("_GlowColor", Color.yellow);
          } else if (value == WakeState.FullyAwake) {
            renderer2D.material.SetColor ("_GlowColor", warningColor);
          } else if (value == WakeState.Chasing) {
            renderer2D.material.SetColor ("_GlowColor", Color.red);
            if (GetComponent<SubtleColorShifter> ()) {
              GetComponent<SubtleColorShifter> ().enabled = false;
            }
          }
        }
      }
    }
  }
  #endregion

  bool attackingForever;

  /// <summary>
  /// Goes up during the wait phase and down when the enemy is untriggered, and is clamped at 0.
  /// </summary>
  float timeSinceWakeup;
  public Soundscape soundScape = Soundscape.None;
  #region Update

  void Update() {
    // Each gate passes automatically when its option is off.
    bool closeEnough = !enemyOptions.onlyAttackIfCloseToPlayer || DistanceToPlayer () < enemyOptions.maxAttackDistance;
    bool playerInSpot = !enemyOptions.onlyAttackIfPlayerInLineOfSight || PlayerInSpotlight (enemyOptions.lineOfSightRadius, enemyOptions.lineOfSightMaxDistance);

    // if we're awake, our speed threshold is lower
    float attackSpeed = enemyOptions.minAttackSpeed;
    // This gives hysteresis: once woken, the player must slow below the lower release speed to
    // escape.
    if (timeSinceWakeup > 0) {
      attackSpeed = enemyOptions.maxAttackReleaseSpeed;
    }
    bool speedOk = !enemyOptions.onlyAttackIfPlayerTooFast || Player.instance.SmoothSpeed.magnitude >= attackSpeed;

    // A fully progressed switch link with triggerFollow set starts the follow regardless of the
    // gates.
    bool triggeredViaSwitch = switchLink && switchInfluence.triggerFollow && switchLink.Progress == 1;

    if (enemyOptions.onlyAttackIfPlayerTooFast) {
      Color targetColor = initialColor;
      if (closeEnough) {
        // For example, at speed 15 with minAttackForeverSpeed 30 the target is halfway to red; the
        // real colour then eases toward it by 10·dt each frame.
        targetColor = Color.Lerp (initialColor, warningColor, Mathf.Clamp (Player.instance.SmoothSpeed.magnitude / enemyOptions.minAttackForeverSpeed, 0.0f, 1.0f));
      } 
      renderer2D.material.SetColor ("_GlowColor", Color.Lerp (renderer2D.material.GetColor ("_GlowColor"), targetColor, MainScript.instance.CurrentDeltaTime * 10));
    }
		
    // triggered
    if ((closeEnough && speedOk && playerInSpot) || triggeredViaSwitch) {
      if (timeSinceWakeup < enemyOptions.waitTimeBeforeStartingToAttack) {
        timeSinceWakeup += MainScript.instance.CurrentDeltaTime;
        TestIfAttackForeverWhenAwake ();
        ShowWakeUpEffect ();
      } else {
        // Runs only on the first chasing frame, while time is advancing, so the start sounds,
        // event and ping fire once per chase and not while paused.
        if (timeFollowing == 0 && MainScript.instance.CurrentDeltaTime * PlayerSpeedTime > 0) {
          if (soundScape == Soundscape.Witch) {
            AudioManager.instance.PlaySound3D (SoundEvents.witchAttack, transform.position);
          } else if (soundScape == Soundscape.PatrolFollowEnemy) {
            AudioManager.instance.PlaySound3D (SoundEvents.patrolFollowEnemyStartsChasing, transform.position);
          } else if (soundScape == Soundscape.Children) {
            AudioManager.instance.PlaySound3D (SoundEvents.babiesScattering, transform.position);
          } else if (soundScape == Soundscape.Horn) {
            HapticFeedback.BossHorn ();
            AudioManager.instance.PlaySound3D (SoundEvents.bossHorn, transform.position);
          }
          Utility.Trigger (OnStartFollowPlayer);
          if (enemyOptions.pingOnStartFollow) {
            mySpawnBehaviour.GlowOnce (enemyOptions.startFollowPingGlowCurve, enemyOptions.startFollowPingDuration);
            StartCoroutine (Extensions2D.DoScalePing (transform, enemyOptions.startFollowPingDuration, enemyOptions.startFollowPingCurve, true));
          }

          // The wake-up particles and sound are cleared before the state moves on to Chasing.
          ResetWakeUpEffect ();
          wakeState = WakeState.Chasing;
        }
        
        RegisterForce ();

        TestIfAttackForeverWhenAwake (true);

        FollowingPlayer = true;
        Vector3 relativePlayerPos = player.transform.position - transform.position;
        
        timeFollowing += MainScript.instance.CurrentDeltaTime * PlayerSpeedTime;
        if (rotateSpeed != 0) {
          // The enemy turns toward the player and then moves along its own up axis, so it heads at
          // the player.
          RotateTowards (rotateSpeed, relativePlayerPos, fixedRotationSpeed, lerpVelocity);
        }
        Move (new Vector3 (0, 1, 0), Space.Self);
        base.Update ();
        // The glow pulses only while the enemy is actually moving or turning toward the player.
        mySpawnBehaviour.SetGlow (enemyOptions.pulsateOnFollow && FollowingPlayer && !Stationary);
      }
    } else {
      timeSinceWakeup -= MainScript.instance.CurrentDeltaTime;
      // The wake-up effect is removed only after timeSinceWakeup has fully decayed to 0.
      timeSinceWakeup = Mathf.Max (0, timeSinceWakeup);

      if (timeSinceWakeup == 0) {
        ResetWakeUpEffect ();
      }

      // The reset makes the next chase fire its start effects again and restarts the explosion
      // growth.
      timeFollowing = 0;
      if (FollowingPlayer) {
        FollowingPlayer = false;
      }
    }
		
    if (enemyOptions.exploding) {
      float blending = 0;
      // For example, explodeCounter 3 and timeFollowing 1.5 sample the curve at 0.5; a counter of
      // 0 leaves blending at 0.
      if (enemyOptions.explodeCounter > 0)
        blending = timeFollowing / enemyOptions.explodeCounter;
      
      if (enemyOptions.triggerSpecialEffectsOnGrowth && growthSpecialEffect) {
        // Growth effects stay on only while timeFollowing is still increasing.
        growthSpecialEffect.enabled = timeFollowing > lastTimeFollowing;
      }
      float scale = enemyOptions.explosionGrowCurve.Evaluate (blending);

      // The scale is not written on frames where the time step is zero.
      if (MainScript.instance.CurrentDeltaTime != 0)
        enemyOptions.growingObject.transform.localScale = initialLocalSizeGrowingObject * scale;
	
      if (timeFollowing > enemyOptions.explodeCounter) {
        Explode ();		
      }
      lastTimeFollowing = timeFollowing;
    }
  }

  /// <summary>
  /// Spawns the explosion prefab under the level object and sets its radius; with no prefab, it
  /// kills the player directly if they are within explosionStrength. The spawn behaviour is then
  /// triggered.
  /// </summary>
  void Explode() {
    Explosion exp = null;
    if (enemyOptions.explosion) {
      GameObject explosion = (GameObject)Instantiate (enemyOptions.explosion, transform.position, Quaternion.identity);
      explosion.transform.parent = MainScript.instance.CurrentLevelObject.transform;
      exp = explosion.GetComponent<Explosion> ();
      exp.multiplicateSpeedWithPlayerSpeed = multiplicateSpeedWithPlayerSpeed;
    }

    if (exp) {
      exp.maxRadius = enemyOptions.explosionStrength;
    } else {
      if (Vector3.Distance (transform.position, player.transform.position) < enemyOptions.explosionStrength) {
        Player.instance.Kill (Vector3.zero);
      }
    }
    GetComponent<SpawnBehaviour> ().TriggerSpawn (false, true, true);
  }
  #endregion
}
