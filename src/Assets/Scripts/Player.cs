/*
 * Controls the player dot. Each frame it reads an input controller, moves the dot toward the
 * finger directly or on a spring, and ramps a touch intensity that becomes the global game speed,
 * which starts play ("birth") or pauses it. Setup must run first: it caches components, picks the
 * controller from the platform and controlType, and subscribes to MainScript, Gate and its own
 * release event. Update runs a fixed pipeline, and LateUpdate then stores the lastPosition that
 * the speed and reach checks compare against. A death goes from Kill (state Dying) through
 * StartPauseGame, which starts KillPlayer once the intensity drains, then to
 * DoMovePlayerToStartArea and Die, which restarts the level.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Player : MonoBehaviour 
{
	/// <summary>
	/// Registered with Globals in Setup together with the transform, and drawn as a wire sphere
	/// when the object is selected.
	/// </summary>
	const float enableColliderDistance = 8.0f;

	//constants about restarting after win state
	const float winRestartDuration = 0.5f;
	/// <summary>
	/// After a win, the black mask fades to opaque over 0.25 s, then the player fades back in over
	/// 0.5 s.
	/// </summary>
	const float winRestartFadeOutDuration = 0.25f;

	//constants about pressAndHoldMessage
	const float maxShortPressTime = 1.0f;
	/// <summary>
	/// Four releases that each follow a press shorter than 1 s show the press-and-hold hint, if
	/// activePressAndHoldInfo is set. A press held past 1 s clears the count.
	/// </summary>
	const int maxNumberOfShortPresses = 4;

	//constants about movement of player
	const float rigidbodyDamping = .75f;
	const float standardSpringForce = 1800f; //1800 as it once was, before being multiplied by CurrentDeltaTime
	/// <summary>
	/// Scales both the spring force and the direct translation toward the finger, which moves at
	/// 22*2.5 = 55 units per scaled second.
	/// </summary>
	public const float springSpeed  = 22f * 1f;
	/// <summary>
	/// The enemy circle cast is skipped when the finger is within 2 units of the dot.
	/// </summary>
	const float sphereCastDelta = 2f;

	[HideInInspector] public PlayerRecordController recordController;


	/// <summary>
	/// Setup picks which IPlayerController component to add from this value, but a tvOS build takes
	/// precedence over it.
	/// </summary>
	public enum Controller {VR=0,Touch,Tilt,Mouse};
	public Controller controlType = Controller.Touch;

	public bool VrMode {
		get {return controlType == Controller.VR;}
	}

	public static Player instance;

	public float deathDelay = 2.0f;

	bool _reduceSizeToHalf = false;
	
	/// <summary>
	/// Acts only when the value actually changes, so repeated sets don't compound. Halving turns
	/// playerRadius 1 into 0.5, and turning it off doubles it back to 1; the collider radius
	/// follows by the same factor.
	/// </summary>
	public bool ReduceSizeToHalf 
	{
		get { return _reduceSizeToHalf; }
		set
		{
			if(value != _reduceSizeToHalf)
			{
				_reduceSizeToHalf = value;
				
				float scaleFactor = value ? .5f : 2;
				playerRadius *= scaleFactor;
				
				GetComponent<CircleCollider2D>().radius *= scaleFactor;
			}
		}
	}

	public ParticleSystem collisionParticles;
	public GameObject spawnOnBirth;

	SpriteRenderer renderer2D;
	CircleCollider2D circleCollider2D;
	Collider2D collider2D;
	SpriteRenderer actionCircleRenderer2D;
	SpriteRenderer actionCircleInactiveRenderer2D;

	public bool record = false;

	public float energyStrength = 0.2f;
	public GameObject energy;
	public GameObject trail;

	public bool playerIsInvincible = false;

	public GameObject deathEmissionEffect;
	/// <summary>
	/// Guards against starting KillPlayer twice: StartPauseGame checks it every Dying frame, and
	/// KillPlayer clears it only after the move back to the start area has finished.
	/// </summary>
	private bool coroutineKillPlayerStarted = false;

	float _playerTransparency = 1.0f;

	public ParticleSystem[] birthParticles;

	[HideInInspector] public bool born;

	public AnimationCurve deathColorCurve;
	public float deathColorDuration = 0.4f;




	public float moveToStartAreaDuration = 0.6f;


	/// <summary>
	/// Holds the initial positions passed to CollectableCollected.
	/// </summary>
	public List< Vector3 > collectedCollectables = new List< Vector3 >();


	public GameObject dotCollectedEffect;
	/// <summary>
	/// Time of the last spawned collect effect, used to allow at most one effect per 0.3 s.
	/// </summary>
	float lastDotCollectedEffect = 0.0f;

	public GameObject actionCircle;
	public GameObject actionCircleInactive;
	public GameObject actionCircleInactiveInnerEffect;

	/// <summary>
	/// While true, PositionPlayer only updates fingerPosition and ApplySpringForce moves the dot.
	/// Releasing the finger and Die both set it to true.
	/// </summary>
	public bool isOnSpring = false;

	public Rigidbody2D rigidbody2D { get; private set; }

	bool screenTouchedLastFrame = false;

	IPlayerController playerController;
	float pressTime;

	public AnimationCurve dotAttractionCurve;

	/// <summary>
	/// Last frame's pressed state, compared with controllerIsPressed to fire the pressed and
	/// released events on edges only.
	/// </summary>
	bool controllerHasBeenPressedLastFrame;
	protected bool controllerIsPressed;
	protected Vector3 controllerPosition;

	/// <summary>
	/// Durations of recent short presses, counted toward the press-and-hold hint.
	/// </summary>
	List < float > lastPressTimes = new List < float >();
	public bool activePressAndHoldInfo = false;

	event Callback OnControllerPressed;
	event Callback OnControllerReleased;

	public GameObject pressAndHoldPrefab;
	GameObject pressAndHold;

	public GameObject fingerReleasedEffect;
	public GameObject fingerPressedAgainEffect;
	/// <summary>
	/// Global collider radius, cached once in Setup and used by TouchOnPlayer.
	/// </summary>
	float circleRadius;

	public float actionCircleRadius = 3.0f;
	float playerRadius = 1.0f;
	/// <summary>
	/// Stays true until a press starts inside the action circle. After that the drag continues
	/// anywhere until StartPauseGame sees the release and sets it back.
	/// </summary>
	bool fingerLifted = true;
	Vector3 screenPos = Vector3.zero;

	public AnimationCurve pingCurve;
	public float pingDuration = .5f;
	public AnimationCurve transparencyCurve;

	float actionCircleSize = 0;

	Vector3 fingerPosition = Vector3.zero;
	/// <summary>
	/// originalFingerPosition and originalGameSpeed are snapshots taken while the finger is lifted;
	/// they are the start point of the slowed-game return in ApplySpringForce.
	/// </summary>
	Vector3 originalFingerPosition;
	float originalGameSpeed;
	Color originalColor;

	/// <summary>
	/// _speed is this frame's displacement and _smoothSpeed its low-pass filtered value; both are
	/// in units per frame until Speed and SmoothSpeed divide them by time.
	/// </summary>
	Vector3 _speed = Vector3.zero;
	Vector3 _smoothSpeed = Vector3.zero;
	Vector3 lastPosition = Vector3.zero;
	float initialTraceParticleSystemEmissionRate;

	public bool leavesTrace = false;
	public ParticleSystem traceParticleSystem;

	[HideInInspector] public bool screenTouched = false;
	private bool playerControlled;
	/// <summary>
	/// Ranges from 0 to 1 and is written to MainScript.GameSpeed each frame unless the game is in
	/// the Winning state.
	/// </summary>
	float touchIntensity = 0.0f;
	/// <summary>
	/// Progress from 0 to 1 of the red tint applied while dying.
	/// </summary>
	float redLerp = 0.0f;
	public float minSpringDistance = 0.2f;


	public float turningRedSpeed = 1.0f;

	

	public float speedValueSmoothStrength = 5;
	AudioSource startPauseSound;

	public float minPitch = 0.3f;
	public float maxPitch = 1.0f;
	public float startPauseSoundFadeSpeed = 5.0f;

	



































	/// <summary>
	/// Called explicitly instead of from Awake. The first Player to run it becomes the static
	/// instance, and later ones keep the existing one. Components are cached before the controller
	/// is chosen.
	/// </summary>
	public void Setup()
	{
		if (!instance) instance = this;

		actionCircleRenderer2D = actionCircle.GetComponent <SpriteRenderer> ();
		actionCircleInactiveRenderer2D = actionCircleInactive.GetComponent <SpriteRenderer> ();

		rigidbody2D = GetComponent<Rigidbody2D>();
		circleCollider2D = GetComponent<CircleCollider2D>();
		collider2D = circleCollider2D;
		// Cached once, so later changes to the collider radius do not reach TouchOnPlayer.
		circleRadius = circleCollider2D.GetGlobalRadius();

		MainScript.instance.OnStateChanged += OnStateChange;

		actionCircle.SetActive (true);

		originalColor = GetComponent<SpriteRenderer>().color;
		EnableBirthParticles(false);

		renderer2D = GetComponent<Renderer>().GetComponent<SpriteRenderer>();

		rigidbody2D.interpolation = RigidbodyInterpolation2D.Interpolate;

		if(MainScript.instance.isTVOS)
			playerController = gameObject.AddComponent<PlayerTVOSController>();
		else if(controlType == Controller.VR)
		{
			playerController = gameObject.AddComponent<PlayerVRController>();
		}
		else if(controlType == Controller.Touch)
		{
			// In editor test mode a mouse controller stands in for touch; otherwise the touch
			// controller is also exposed through TouchController so offset touch can be
			// configured.
			if(MainScript.instance.testInEditor)
			{
				playerController = gameObject.AddComponent<PlayerMouseController>();
			}
			else
			{
				TouchController = gameObject.AddComponent<PlayerTouchController>();
				playerController = TouchController;
				TouchController.allowOffsetTouch = (SaveAndLoad.OffsetActivated);
			}
		}
		else if(controlType == Controller.Tilt)
		{
			playerController = gameObject.AddComponent <PlayerTiltController>();
		}

		// In replay mode the controller stays disabled and does not steer the dot.
		if(MainScript.instance.replayMode)
		{
			playerController.SetEnabled(false);
		}

		// The record controller exists only when record is set; when playback completes, its
		// callback restores the mouse or touch controller.
		if(record)
		{
			recordController = gameObject.AddComponent <PlayerRecordController>();
			recordController.OnPlaybackCompleteCallback = OnPlaybackComplete; 
			recordController.enabled = record;
		}

		// Every release of the controller may trigger a ping of the inactive action circle.
		OnControllerReleased += TestTouchOutsidePlayer;
		MainScript.instance.OnInGameStateChanged += InGameStateChanged;
		Gate.GateTouched += HandleGateTouched;

		Globals.instance.colliderRelevantObjects.Add(new Globals.ColliderRelevantObject(transform, enableColliderDistance));
	}

	public PlayerTouchController TouchController { get; private set; }

	/// <summary>
	/// Dot effects are parented to the player and live for 5 s. Touching the gate destroys those
	/// still alive; entries already destroyed compare equal to null in Unity and are skipped.
	/// </summary>
	void HandleGateTouched()
	{
		foreach(var dotEffect in dotCollectedEffects)
		{
			if(dotEffect != null)
			{
				Destroy(dotEffect.gameObject);
			}
		}
		dotCollectedEffects.Clear();
	}

	/// <summary>
	/// Removes the three external subscriptions made in Setup. The release handler is on this
	/// object's own event and goes away with it.
	/// </summary>
	void OnDestroy() 
	{
		MainScript.instance.OnStateChanged -= OnStateChange;
		MainScript.instance.OnInGameStateChanged -= InGameStateChanged;
		Gate.GateTouched -= HandleGateTouched;
	}

	void UpdateEnergyGlow()
	{
		if(energy)
		{
			// For example, a smoothed speed of 3 units/s gives min(3*0.2, 1) = 0.6, and at half
			// game speed the glow opacity is 0.3.
			float transparency = Mathf.Min(SmoothSpeed.magnitude * energyStrength, 1) * MainScript.instance.GameSpeedNormalized;
			energy.GetComponent <SpriteRenderer>().SetTransparency(transparency);
		}
	}

	public void OnStateChange(GameState state)
	{
		// The trail is visible only in the Alive state.
		trail.SetActive(state == GameState.Alive);
	}

	public void InGameStateChanged(bool value)
	{
		GetComponent<Collider2D>().enabled = value;
	}

	public float PlayerTransparency {
		get
		{
			return _playerTransparency;
		}

		set
		{
			if(value != _playerTransparency)
			{
				_playerTransparency = value;
			}
		}
	}



	/// <summary>
	/// Haptics, the velocity reset and the optional snap to the collision point run before the
	/// guard, so they also happen when the kill is rejected. A zero vector means "no position", so
	/// the dot does not move for it. Returns true only when the state actually switches to Dying.
	/// </summary>
	public bool Kill(Vector3 playerCollisionPosition = default(Vector3))
	{
		HapticFeedback.PlayerKilled();
		rigidbody2D.velocity = Vector3.zero;
		if (playerCollisionPosition != default(Vector3)) transform.position = playerCollisionPosition;
		if (Utility.State(GameState.Dying) || Utility.State(GameState.Winning) || playerController.IsInvincible() || playerIsInvincible) return false;
	
		MainScript.instance.GameState = GameState.Dying;
		StartCoroutine(AnimateDeathColor());

		return true;
	}

	void IncreaseNumberOfDeaths()
	{
		// Records the death in the current level's save entry, reports it to the server,
		// optionally writes the offline log, and then updates the external death counter.
		XMLSaveEntry entry = SaveAndLoad.GetOrCreateSaveEntry(MainScript.instance.CurrentLevelId);
		entry.AddDeath();
		WebUtility.SendInformationToServer("DEATH", "203.0.113.10/dotavoid/add_data.php");
		if(MainScript.instance.savePlayerDataOffline) SaveLogFile.Save ();

		DeathCounter.UpdateGameCenterOnNumberOfDeaths();
	}

	/// <summary>
	/// Runs once per death, started from StartPauseGame. It freezes physics, plays the death
	/// sounds, counts the death, spawns an effect that is destroyed after 3 s, waits, and then
	/// returns the dot to the start area.
	/// </summary>
	IEnumerator KillPlayer () 
	{


		rigidbody2D.isKinematic = true;

		InterpolateActionCircle(1);

		AudioManager.instance.PlaySound3D(SoundEvents.death, transform.position);
		AudioManager.instance.TriggerSoundEvent(SoundEvents.deathEvent, transform.position);
		
		IncreaseNumberOfDeaths();

		if(deathEmissionEffect)
		{
			GameObject deathEffect = (GameObject)Instantiate(deathEmissionEffect, transform.position, Quaternion.identity);
			Destroy(deathEffect, 3.0f);
		}

		if(coroutineKillPlayerStarted)
		{
			Utility.LogError("Coroutine KillPlayer is called more than once at a time");
		}
		coroutineKillPlayerStarted = true;

		// A finger already down at death must be lifted first; only a fresh touch after that cuts
		// the wait short. For example, with deathDelay 2, lifting at 0.5 s and touching again at
		// 0.8 s ends the wait at 0.8 s, while holding throughout waits the full 2 s.
		bool touch = Input.touches.Length > 0;
		float timer = 0;
		while(timer < deathDelay)
		{
			timer += Time.deltaTime;

			if(Input.touches.Length == 0) touch = false;

			if(Input.touches.Length > 0 && !touch)
			{
				timer = deathDelay;
			}

			yield return null;
		}

		rigidbody2D.isKinematic = false;

		// The flag is cleared only after the move has finished, so the guard in StartPauseGame
		// cannot start a second KillPlayer during it.
		yield return StartCoroutine(instance.DoMovePlayerToStartArea());	

		coroutineKillPlayerStarted = false;
	}

	public float MaxBornPercentage { get; private set; }
	
	public float respawnProgress { get; private set; }

	/// <summary>
	/// Makes the dot invincible and disables its controller and collider during the transition.
	/// Outside a win it lerps the dot to the start area over moveToStartAreaDuration while
	/// MaxBornPercentage shrinks to 0. After a win it instead fades the black mask to opaque, then
	/// restarts the level and fades the player back in.
	/// </summary>
	public IEnumerator DoMovePlayerToStartArea()
	{
		respawnProgress = 0;
		playerIsInvincible = true;

		Vector3 initialPosition = transform.position;
		playerController.SetEnabled(false);
		GetComponent<Collider2D>().enabled = false;

		float initialMaxBornPercentage = MaxBornPercentage;
		bool fadePlayerIn = false;

		if (!Utility.State (GameState.Winning)) 
		{
			yield return StartCoroutine (Utility.ProgressOverTime ((progress) => {
				transform.position = Vector3.Lerp (initialPosition, MainScript.instance.startAreaPos, progress);
				MaxBornPercentage = Mathf.Lerp (initialMaxBornPercentage, 0, progress);

				respawnProgress = progress;
				if(Utility.State(GameState.Dying))
				{
					InterpolateActionCircle(1-progress);
				}
			}, moveToStartAreaDuration));
		}
		else 
		{
			fadePlayerIn = true;
			float currentBlackMaskTransparency = MainScript.instance.blackMask.GetTransparency();
			yield return StartCoroutine(Utility.ProgressOverTime((float progress) => {
				MainScript.instance.blackMask.SetTransparency(Mathf.Lerp(currentBlackMaskTransparency, 1, progress));
			}, winRestartFadeOutDuration));
			fadePlayerIn = true;
		}

		playerController.SetEnabled(true);
	
		playerIsInvincible = false;

		// Waits one frame after re-enabling the controller, then saves and restarts.
		yield return null;
		SaveAndLoad.Save();

		Die ();

		 respawnProgress = 0;

		if (fadePlayerIn) 
		{
			yield return StartCoroutine(Utility.ProgressOverTime((float progress) => {
				PlayerTransparency = progress;
				InterpolateActionCircle(0);

			}, winRestartDuration));
		}
	}

	/// <summary>
	/// Restarts the level and resets the dot to an unborn state at the start area. Setting
	/// isOnSpring means the next grab moves the dot by spring rather than by teleport. The collider
	/// stays off until the next touch raises the intensity.
	/// </summary>
	public void Die()
	{
		isOnSpring = true;

		born = false;
		MaxBornPercentage = 0;

		MainScript.instance.RestartLevel ();
		GetComponent<Collider2D>().enabled = false;

		redLerp = 0;
		touchIntensity = 0;
		fingerLifted = true;

		SetPlayerToStartPosition();
		InterpolateActionCircle();
	}

	public void SetPlayerToStartPosition()
	{
		// startAreaPos is applied as a local position, so the player is first parented to the
		// current level object.
		transform.parent = MainScript.instance.CurrentLevelObject.transform;
		PositionPlayerImmediately(MainScript.instance.startAreaPos);
		ResetTouchIntensity();
	}


	public int numberOfCollectedGoldDots { get; set; }

	public void GoldDotCollected()
	{
		AudioManager.instance.PlaySound3D (SoundEvents.goldDotPickup, transform.position);
		numberOfCollectedGoldDots++;
	}

	/// <summary>
	/// Setting lastPosition as well means the next speed calculation sees no movement instead of a
	/// jump.
	/// </summary>
	void PositionPlayerImmediately(Vector3 pos)
	{
		transform.localPosition = pos;
		lastPosition = pos;
		originalFingerPosition = pos;
	}

	/// <summary>
	/// The background's red channel follows deathColorCurve over deathColorDuration; with 0.4 s,
	/// the frame at 0.2 s uses the curve value at 0.5. The background then returns to black.
	/// </summary>
	IEnumerator AnimateDeathColor ()
	{
		float deathDuration = 0;
		while(deathDuration < deathColorDuration)
		{
			deathDuration += Time.deltaTime;

			float intensity = deathColorCurve.Evaluate(deathDuration / deathColorDuration);

			MainScript.instance.mainCam.backgroundColor = new Color(intensity, 0, 0);

			yield return null;
		}

		MainScript.instance.mainCam.backgroundColor = Color.black;
	}

	/// <summary>
	/// Called from StartPauseGame the first time touchIntensity exceeds 1.
	/// </summary>
	void Birth(){
		MainScript.instance.GameState = GameState.Alive;
		born = true;
		GetComponent<Collider2D>().enabled = true;
	}

	public List<CollectedDotInfo> collectedDots = new List<CollectedDotInfo>();
	List<ParticleSystem> dotCollectedEffects = new List<ParticleSystem>();

	public class CollectedDotInfo
	{
		public Vector3 initialPosition;
		public Vector3 collectedPosition;
		public bool isCollectable;

		public CollectedDotInfo(Vector3 initialPosition, Vector3 collectedPosition, bool isCollectable)
		{
			this.initialPosition = initialPosition;
			this.isCollectable = isCollectable;
			this.collectedPosition = collectedPosition;
		}
	}

	/// <summary>
	/// Every call records the dot, but effects are throttled. Calls at 1.0, 1.1 and 1.5 s spawn
	/// effects only at 1.0 and 1.5 s, since 0.1 s is under the 0.3 s gap. Effects are parented to
	/// the player and tracked so that a gate touch can clear them.
	/// </summary>
	public void DotCollected(Vector3 dotPosition, bool showEffect = true, Vector3 initialPosition = default(Vector3), bool isCollectable = false)
	{
		var playerPosition = transform.position;
		if (dotCollectedEffect && showEffect && Time.time - lastDotCollectedEffect > 0.3f) 
		{
			lastDotCollectedEffect = Time.time;
			var effect = InstancePoolHandler.instance.Instantiate(dotCollectedEffect, playerPosition, Quaternion.identity);
			effect.transform.parent = transform;
			Destroy(effect, 5.0f);
			dotCollectedEffects.Add(effect.GetComponent<ParticleSystem>());
		}

		collectedDots.Add(new CollectedDotInfo(initialPosition, dotPosition, isCollectable));
	}

	public void CollectableCollected(Vector3 initialPosition)
	{
		collectedCollectables.Add(initialPosition);
	}

	/// <summary>
	/// Acts only on a change of state. Entering the spring keeps momentum by giving the rigidbody
	/// the smoothed speed; leaving it snaps the dot onto the finger and stops it.
	/// </summary>
	public void SetOnSpring (bool value) 
	{
		if (value && !isOnSpring)
		{
			isOnSpring = true;
			rigidbody2D.velocity = instance.SmoothSpeed;
		}
		else if (!value && isOnSpring)
		{
			isOnSpring = false;

			transform.position = fingerPosition;
			rigidbody2D.velocity = Vector3.zero;
		}
	}

	public IPlayerController PlayerController{
		get{
			return playerController;
		}
		set{
			playerController = value;
		}
	}

		


	/// <summary>
	/// Outside the game the pressed state is forced to false, which still fires the released event
	/// if the controller was held. Each pressed or released event fires once per transition.
	/// </summary>
	protected void UpdatePlayerControllerValues()
	{
		if(MainScript.instance.InGame)
		{
			controllerIsPressed = playerController.IsPressed();
			controllerPosition = playerController.GetWorldPosition();
		}
		else
		{
			controllerIsPressed = false;
		}

		if(!controllerHasBeenPressedLastFrame && controllerIsPressed)
		{
			Utility.Trigger(OnControllerPressed);
		}
		else if(controllerHasBeenPressedLastFrame && !controllerIsPressed)
		{
			Utility.Trigger(OnControllerReleased);
		}

		controllerHasBeenPressedLastFrame = controllerIsPressed;
	}

	/// <summary>
	/// Strict comparison, so a point exactly on the radius counts as outside.
	/// </summary>
	public bool InsideActionCircleRadius(Vector3 pos, float objectRadius = 0)
	{
		return Vector3.Distance(pos, transform.position) < (actionCircleRadius + objectRadius);
	}

	public bool TouchOnPlayer(Vector3 pos, float objectRadius = 0)
	{
		return Vector3.Distance(pos, transform.position) < (circleRadius + objectRadius);
	}

	protected bool FingerInsideActionCircleRadius()
	{
		screenPos = controllerPosition;
		return InsideActionCircleRadius(screenPos);
	}

	/// <summary>
	/// Counts only while on the spring: a finger more than maxDistanceToPlayer (2D distance) away
	/// from a springing dot is treated as not touching.
	/// </summary>
	bool FingerTooFarAwayFromPlayer()
	{
		return (controllerPosition.ConvertTo2D() - transform.position.ConvertTo2D()).magnitude > maxDistanceToPlayer && isOnSpring;
	}

	/// <summary>
	/// On each change of the touched state it plays the pressed-again effect only inside the action
	/// circle, and the released effect only while Alive. It then updates the short-press count; the
	/// press timer updates every frame.
	/// </summary>
	public void CheckTouch()
	{
		bool fingerTooFarAway = FingerTooFarAwayFromPlayer();
		if (!fingerTooFarAway)
		{
			screenTouched = controllerIsPressed;
		}
		else
		{
			screenTouched = false;
		}

		if(screenTouched != screenTouchedLastFrame)
		{
			if(screenTouched && FingerInsideActionCircleRadius())
			{
				ShowFingerPressedAgainEffect();
			}
			else if(!screenTouched && Utility.State(GameState.Alive))
			{
				ShowFingerReleasedEffect();
			}
			screenTouchedLastFrame = screenTouched;
			UpdatePresses();
		}

		UpdatePressTime();
	}

	/// <summary>
	/// Once the current press passes maxShortPressTime, the collected short presses are dropped and
	/// any shown hint is hidden.
	/// </summary>
	void UpdatePressTime()
	{
		if(screenTouched)
		{
			pressTime += Time.deltaTime;
			if(pressTime > maxShortPressTime && lastPressTimes.Count > 0)
			{
				lastPressTimes.Clear();

				if(pressAndHold)
				{
					pressAndHold.GetComponentInChildren < PressAndHold >().isVisible = false;
				}
			}
		}
	}
	
	public float maxDistanceToPlayer = 10;

	/// <summary>
	/// On release, a press shorter than 1 s is counted, and the timer always resets.
	/// </summary>
	void UpdatePresses()
	{
		if(!screenTouched)
		{
			if(pressTime < maxShortPressTime) lastPressTimes.Add(pressTime);
			pressTime = 0;

			if(lastPressTimes.Count >= maxNumberOfShortPresses && activePressAndHoldInfo)
			{
				ShowPressAndHoldText();
			}
		}
	}

	/// <summary>
	/// The hint is instantiated once at the player's centre and later only made visible again.
	/// </summary>
	private void ShowPressAndHoldText()
	{
		if(!pressAndHold)
		{
			pressAndHold = Instantiate(pressAndHoldPrefab) as GameObject;
			pressAndHold.transform.parent = transform;
			pressAndHold.transform.localPosition = Vector3.zero;
		}
		else
		{
			pressAndHold.GetComponentInChildren < PressAndHold >().isVisible = true;
		}
	}

	/// <summary>
	/// The sound plays even without an effect prefab; the spawned effect is destroyed after 4 s.
	/// </summary>
	public void ShowFingerReleasedEffect()
	{
		AudioManager.instance.TriggerSoundEvent(SoundEvents.fingerReleasedEvent, transform.position);

		if(!fingerReleasedEffect) return;
		
		GameObject fingerReleasedEffectOnPlayer = (GameObject)Instantiate(fingerReleasedEffect, transform.position, Quaternion.identity);
		Destroy(fingerReleasedEffectOnPlayer, 4);
	}

	public void ShowFingerPressedAgainEffect()
	{
		AudioManager.instance.TriggerSoundEvent(SoundEvents.fingerPressedEvent, transform.position);
		
		if(!fingerPressedAgainEffect) return;

		GameObject fingerPressedAgainEffectOnPlayer = (GameObject)Instantiate(fingerPressedAgainEffect, transform.position, Quaternion.identity);
		Destroy(fingerPressedAgainEffectOnPlayer, 4);
	}

	private void MirrorLensFlaresOnPlayer()
	{
		MainScript.instance.PPLensFlareEffectActivated = true;
		MainScript.instance.renderSettings.LensFlareScript.SetReverse(-1);
		MainScript.instance.renderSettings.LensFlareScript.SetOriginWorldUnits(transform.position);
	}

	/// <summary>
	/// Order matters. The controller snapshot comes first because every later step reads it;
	/// CheckTouch sets screenTouched before the input and start/pause steps use it; the speed is
	/// measured after all movement, against the lastPosition stored in LateUpdate.
	/// </summary>
	void Update()
	{
		UpdatePlayerControllerValues();

		HandleSpringPhysics();

		CheckTouch();

		HandlePlayerInput();

		ShowOrHideActionCircle();

		ApplySpringForce();

		UpdatePlayerSpeed();

		StartPauseGame();

		UpdateEnergyGlow();
	}

	void LateUpdate()
	{
		lastPosition = transform.position;
	}
	
	/// <summary>
	/// Pings only when the release happens outside the action circle, not over a menu, in game and
	/// while Alive.
	/// </summary>
	void TestTouchOutsidePlayer()
	{
		if(!FingerInsideActionCircleRadius() && MainScript.instance.InGame && !GUIContainer.mainGUIContainer.InMenu(controllerPosition) && Utility.State(GameState.Alive))
		{
			Ping();
		}
	}

	void Ping()
	{
		StartCoroutine (actionCircleInactive.GetComponent <SpriteRenderer> ().Glow (pingDuration, pingCurve));
		StartCoroutine(actionCircleInactiveInnerEffect.GetComponent<SpriteRenderer>().TransparencyGlow(pingDuration, transparencyCurve));
		
		AudioManager.instance.PlaySound3D(SoundEvents.startAreaPing, actionCircle.transform.position);
	}

	/// <summary>
	/// Frame-rate independent damping (see rigidbodyDamping). Rotation is reset whenever the dot is
	/// not on the spring.
	/// </summary>
	void HandleSpringPhysics()
	{
		rigidbody2D.velocity = rigidbody2D.velocity * Mathf.Pow(rigidbodyDamping, 60 * Time.deltaTime);

		if (!isOnSpring)
		{
			transform.rotation = Quaternion.identity;
		}
	}

	/// <summary>
	/// In game, only the Alive state updates the circle here; in the Dying and Winning states the
	/// coroutines drive it.
	/// </summary>
	void ShowOrHideActionCircle()
	{
		if (MainScript.instance.InGame) {
			if (Utility.State (GameState.Alive)) 
			{
				InterpolateActionCircle();
			} 
			else if (Utility.State (GameState.Dying))
			{
				
			}
			else if (Utility.State (GameState.Winning)) 
			{
			}
		} 
		else InterpolateActionCircle();
	}

	/// <summary>
	/// A percentage of 1 shrinks the circle to playerRadius and 0 grows it to actionCircleRadius.
	/// With radii 1 and 3, 0.5 gives a size of 2.
	/// </summary>
	void AdaptSizeOfActionCircle(float percentage)
	{
		actionCircleSize = Mathf.Lerp(playerRadius, actionCircleRadius, 1 - percentage);
		actionCircle.transform.localScale = new Vector3(actionCircleSize, actionCircleSize, actionCircleSize);
	}

	/// <summary>
	/// While Alive the circle follows game speed: at full speed it shrinks onto the player and the
	/// active sprite is opaque. Otherwise it is 1, or 0 while the level selection is zooming.
	/// </summary>
	public void InterpolateActionCircle()
	{
		if(Utility.State(GameState.Alive))
		{
			InterpolateActionCircle(MainScript.instance.GameSpeedNormalized);
		}
		else
		{
			bool notZooming = LevelSelectionCreator.Instance.IsZooming == LevelSelectionCreator.Zooming.None;
			InterpolateActionCircle(notZooming ? 1 : 0);
		}
	}

	/// <summary>
	/// Cross-fades the active and inactive circle sprites, both scaled by PlayerTransparency, and
	/// resizes the circle.
	/// </summary>
	public void InterpolateActionCircle(float value)
	{
		actionCircleRenderer2D.SetTransparency(value * PlayerTransparency);
		actionCircleInactiveRenderer2D.SetTransparency((1 - value) * PlayerTransparency);
		AdaptSizeOfActionCircle(value);
	}
		

	public Vector2 GetActionCircleSize()
	{
		return new Vector2(actionCircleSize, actionCircleSize);
	}

	/// <summary>
	/// Input is ignored while dying, and while winning unless the controller allows it. A grab must
	/// start inside the action circle, and once grabbed the drag continues outside it.
	/// </summary>
	public void HandlePlayerInput()
	{
		if(MainScript.instance.GameState == GameState.Dying) return;
		if(MainScript.instance.GameState == GameState.Winning && !playerController.IsControllableInWinningState) return;
		
		screenPos = controllerPosition;


		if (controllerIsPressed)
		{
			if(!fingerLifted || FingerInsideActionCircleRadius())
			{
				fingerLifted = false;
				PositionPlayer(screenPos);
			}	
		}
	}

	/// <summary>
	/// z is flattened to 0. While winning the dot is placed directly. On the spring only the target
	/// is stored. Off the spring, enemies along the path are hit first; an obstacle switches the
	/// dot to the spring, and a clear path teleports it.
	/// </summary>
	public void PositionPlayer(Vector3 pos)
	{
		pos = new Vector3(pos.x, pos.y, 0);

		fingerPosition = pos;

		if(Utility.State(GameState.Winning))
		{
			transform.localPosition = pos;
			return;
		}

		if (!isOnSpring)
		{
			if(Utility.State(GameState.Dying)) return;
			
			TestEnemyBetweenPlayerAndFinger();
			if (ObstacleBetweenPlayerAndFinger())
			{
				SetOnSpring (true);
			}
			else if(!Utility.State(GameState.Dying))
			{
				transform.localPosition = pos;
			}
		}
	}

	/// <summary>
	/// Skipped when the collider is disabled or the move is 2 units or less. The cast has no layer
	/// mask, and only the first hit is checked for an Enemy, which receives the hit centroid.
	/// </summary>
	void TestEnemyBetweenPlayerAndFinger()
	{
		if(GetComponent<Collider2D>() && !GetComponent<Collider2D>().enabled) return;

		var diff = fingerPosition - transform.position;
		if(diff.magnitude <= sphereCastDelta) return;
		var colliderWorldRadius = GetComponent<CircleCollider2D>().radius * transform.localScale.x;
		var hit = Physics2D.CircleCast (transform.position, colliderWorldRadius, diff.normalized, diff.magnitude);
		if(hit)
		{
			Enemy enemy = hit.collider.gameObject.GetComponent<Enemy> ();
			if(enemy)
			{
				enemy.OnCollision(gameObject, hit.centroid);
			}
		}
	}

	public float ColliderWorldScale 
	{ 
		get
		{ 
			return circleCollider2D.radius * transform.localScale.x;
		}
	}
	
	/// <summary>
	/// Casts the collider circle toward the finger against obstacles and portals, or against
	/// portals only while winning. A zero offset is replaced by a tiny diagonal so that normalizing
	/// and casting stay valid.
	/// </summary>
	public bool ObstacleBetweenPlayerAndFinger () 
	{
		var diff = fingerPosition - transform.position;
		int layerMask = 1 << Layer.Get(Layers.Obstacle);
		int portalLayerMask = 1 << Layer.Get(Layers.Portal);
		layerMask |= portalLayerMask;
		
		if(Utility.State(GameState.Winning))
		{
			layerMask = portalLayerMask;
		}

		if (diff == Vector3.zero) diff = Vector3.one * 0.01f;
		var colliderWorldRadius = ColliderWorldScale;
		var hit = Physics2D.CircleCast (transform.position, colliderWorldRadius, diff.normalized, diff.magnitude, layerMask);

		if(hit)
		{
			#pragma warning disable 168
			// At full game speed, hitting the door snaps the dot to the hit centroid and notifies
			// the gate.
			if(hit.collider.name == "door collider" && MainScript.instance.GameSpeedNormalized == 1) 
			{
				transform.position = hit.centroid;
				Gate.currentInstance.GateReachedByPlayer(collider2D);
			}
		}

		return hit;
	}

	void OnDrawGizmosSelected()
	{
		Gizmos.DrawWireSphere(transform.position, enableColliderDistance);
	}

	/// <summary>
	/// While the finger is lifted, the current game speed and position are snapshotted. An obstacle
	/// in the way pulls the dot with a spring force. A clear path at standard speed translates it
	/// until it reaches the finger. In a slowed game the position is lerped with the game speed's
	/// progress.
	/// </summary>
	void ApplySpringForce()
	{
		if(isOnSpring) 
		{
			if(Utility.State(GameState.Alive) || playerController.IsControllableInWinningState) 
			{
				Vector3 diff = fingerPosition - transform.position;
				if (fingerLifted)
				{
					originalGameSpeed = MainScript.instance.GameSpeed;
					originalFingerPosition = transform.position;
				}

				if (ObstacleBetweenPlayerAndFinger()) 
				{
					float springForce = standardSpringForce;
					float distance = diff.magnitude;
					// Near the target the force drops with distance: at 1 unit it is 1800*1/2 =
					// 900.
					if(distance < 1.5f) springForce = springForce * distance / 2f;

					// When controllable in the Winning state, real delta time is used instead of
					// the game's current delta time.
					float dt = MainScript.instance.CurrentDeltaTime;
					if(playerController.IsControllableInWinningState && Utility.State(GameState.Winning))
					{
						dt = Time.deltaTime;
					}

					rigidbody2D.AddForce (diff.normalized * springSpeed * springForce * dt);
				}
				else if (MainScript.instance.GameSpeedNormalized == MainScript.instance.standardGameSpeed || (playerController.IsControllableInWinningState && Utility.State(GameState.Winning))) 
				{
					float dt = MainScript.instance.CurrentDeltaTime;
					if(playerController.IsControllableInWinningState && Utility.State(GameState.Winning))
					{
						dt = Time.deltaTime;
					}

					transform.Translate (diff.normalized * springSpeed * 2.5f * dt);

					Vector3 movement = transform.position - lastPosition;
					// Leaves the spring once this frame's movement from lastPosition reaches the
					// finger.
					if (Extensions2D.ReachesTarget (lastPosition, movement, fingerPosition)) SetOnSpring (false);
				}
				else 
				{
				
					float gameSpeedScalar = 1;

					// For example, with an original speed of 0.2 and a current speed of 0.6, the
					// scalar is 0.4/0.8 = 0.5, so the dot sits halfway. The guard avoids dividing
					// by zero when the original speed was 1.
					if(1-originalGameSpeed != 0) gameSpeedScalar = (MainScript.instance.GameSpeed-originalGameSpeed)/(1-originalGameSpeed);//Game Speed is interpolated while player moves from (finger released) originalFingerPosition to fingerPosition
					transform.position = Vector3.Lerp (originalFingerPosition, fingerPosition, gameSpeedScalar);

					if(MainScript.instance.GameSpeed >= 1) SetOnSpring(false);
				}
			}
		}
	}

	/// <summary>
	/// Converts per-frame displacements into units per second.
	/// </summary>
	public Vector3 Speed { get { return _speed / Time.smoothDeltaTime; } }
	public Vector3 SmoothSpeed{ get { return _smoothSpeed / Time.deltaTime; } }

	public Vector3 LastPosition { get { return lastPosition; } }

	void UpdatePlayerSpeed()
	{
		_speed = transform.position - lastPosition;
		// Moves toward the raw speed by dt*5 of the gap each frame, about 0.083 at 60 fps. The
		// trace emission rate is the smoothed speed times the first nonzero base rate captured.
		_smoothSpeed = Vector3.Lerp(_smoothSpeed, _speed, Time.deltaTime * speedValueSmoothStrength);

		if (leavesTrace && Utility.State (GameState.Alive) && traceParticleSystem) 
		{
			if (initialTraceParticleSystemEmissionRate == 0)
				initialTraceParticleSystemEmissionRate = traceParticleSystem.GetEmissionRate ();
		
			var em = traceParticleSystem.emission;
			em.rate = new ParticleSystem.MinMaxCurve (SmoothSpeed.magnitude * initialTraceParticleSystemEmissionRate);
		}

		
	}

	void ResetTouchIntensity()
	{
		touchIntensity = 0f;
	}

	public bool PlayerControlled { get; private set; }

	/// <summary>
	/// Holding a grabbed finger raises touchIntensity by dt/gameStartDelay; otherwise it falls by
	/// dt/gameStopDelay, or drops to 0 while dying. With a gameStartDelay of 0.5, full speed is
	/// reached after 0.5 s. MaxBornPercentage keeps the peak of the previous frame's intensity.
	/// </summary>
	void StartPauseGame () 
	{
		//default values
		PlayerControlled = false;
		MaxBornPercentage = Mathf.Max(touchIntensity, MaxBornPercentage);

		//the player is between the state alive and pause/start (touchIntensity is the indicator for this)
		if (screenTouched && !fingerLifted && !Utility.State(GameState.Dying))
		{
			if(touchIntensity == 0)
			{
				HapticFeedback.PlayerTouched();
			}
			PlayerControlled = true;

			touchIntensity += Time.deltaTime / MainScript.instance.gameStartDelay;
			if(!GetComponent<Collider2D>().enabled) GetComponent<Collider2D>().enabled = true;
	
			if(!born) EnableBirthParticles(true);
			
		}
		else if(!screenTouched || fingerLifted || Utility.State(GameState.Dying))
		{
			PlayerControlled = false;

			touchIntensity -= Time.deltaTime / MainScript.instance.gameStopDelay;
			if(Utility.State(GameState.Dying)) touchIntensity = 0;

			// A release also forces fingerLifted and isOnSpring, so the next grab must start in
			// the action circle and the dot returns by spring.
			fingerLifted = true;
			isOnSpring = true;

			if(!born) EnableBirthParticles(false);

			if (MainScript.instance.GameState == GameState.Dying) 
			{
				redLerp += Time.deltaTime / turningRedSpeed;
				redLerp = Mathf.Min(redLerp, 1.0f);

				renderer2D.TurnToColor(originalColor, Color.red, redLerp);
			}
		}


		if (touchIntensity <= 0)
		{
			touchIntensity = 0f;

			// Once a dying dot's intensity reaches 0, KillPlayer is started, at most once per
			// death.
			if (Utility.State (GameState.Dying)) 
			{
				fingerLifted = false;
				if(!coroutineKillPlayerStarted) StartCoroutine(KillPlayer());
			}
		}

		if (touchIntensity > 1)
		{
			touchIntensity = 1;
			if(!born)
			{
				EnableBirthParticles(false);
				GetComponent<Renderer>().material.color = Color.white;
				Birth();
			}
		}

		if (!Utility.State (GameState.Winning))
		{
			MainScript.instance.GameSpeed = touchIntensity;
		}

		HandleStartPauseSound();
	}

	/// <summary>
	/// Looks up the ramp sound by name on first use. While the game speed is strictly between 0 and
	/// 1 the sound plays, its pitch follows the speed between minPitch and maxPitch, and its volume
	/// fades toward 1; a newly started sound begins silent and fades in. Otherwise the volume fades
	/// to 0, and it is muted whenever sound is off.
	/// </summary>
	void HandleStartPauseSound()
	{
		if(startPauseSound == null)
		{
			startPauseSound = GameObject.Find("sfx_player_ramp_001").GetComponent < AudioSource >();
		}

		if(MainScript.instance.GameSpeedNormalized > 0 && MainScript.instance.GameSpeedNormalized < 1)
		{
			if(!startPauseSound.isPlaying) 
			{
				startPauseSound.Play();
				startPauseSound.volume = 0;

			}

			startPauseSound.pitch = Mathf.Lerp(minPitch, maxPitch, MainScript.instance.GameSpeedNormalized);
			startPauseSound.volume = Mathf.Lerp(startPauseSound.volume, 1, startPauseSoundFadeSpeed * Time.deltaTime);
		
		}
		else
		{
			startPauseSound.pitch = Mathf.Lerp(minPitch, maxPitch, MainScript.instance.GameSpeedNormalized);
			startPauseSound.volume = Mathf.Lerp(startPauseSound.volume, 0, startPauseSoundFadeSpeed * Time.deltaTime);
		}

		if(!AudioManager.instance.playSound)
		{
			startPauseSound.volume = 0;
		}
	}

	void EnableBirthParticles(bool value)
	{
		foreach(var ps in birthParticles)
		{
			var em = ps.emission;
			em.enabled = value;
		}
	}

	/// <summary>
	/// Saves only while the recorder is in the Recording state.
	/// </summary>
	public void SaveRecord(){
		if(recordController && recordController.recordState == RecordState.Recording){
			recordController.SaveRecord();
		}
	}

	/// <summary>
	/// Only if a record loads does it switch to playback and restart the level.
	/// </summary>
	public void ShowRecord(){
		if(recordController && recordController.LoadRecord()){
			recordController.recordState = RecordState.Playback;
			playerController = recordController;
			Die ();
		}
		else{
			Utility.Log ("Currently there is no playback saved for this level.");
		}
	}

	/// <summary>
	/// Because this is an iterator, nothing happens unless it is run as a coroutine. A duration of
	/// -1 keeps the new controller; any other value restores the previous one after that many
	/// seconds.
	/// </summary>
	public IEnumerator SetPlayerController(IPlayerController c, float duration = -1){
		IPlayerController currentController = playerController;
		playerController = c;
		if(duration != -1){
			yield return StartCoroutine(SetPlayerControllerAfterTime(currentController, duration));
		}
	}

	IEnumerator SetPlayerControllerAfterTime(IPlayerController c, float time){
		yield return new WaitForSeconds (time);
		playerController = c;
	}

	/// <summary>
	/// Restores the mouse controller in editor test mode, or the touch controller otherwise, and
	/// resumes recording.
	/// </summary>
	void OnPlaybackComplete(){
		if(MainScript.instance.testInEditor){
			playerController = gameObject.GetComponent<PlayerMouseController>();
		}
		else{
			playerController = gameObject.GetComponent<PlayerTouchController>();
		}

		if(recordController){
			recordController.recordState = RecordState.Recording;
		}
	}

	/// <summary>
	/// Plays back the given record from its start and restarts the level. Without a record
	/// controller it does nothing.
	/// </summary>
	public void Playback(XMLRecord rec){
		if(recordController){
			recordController.store = rec;
			recordController.recordState = RecordState.Playback;
			recordController.playbackIterator = 0;
			playerController = recordController;
			Die();
		}
	}
}
