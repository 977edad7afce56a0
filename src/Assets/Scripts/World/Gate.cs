/*
 * Runs a level-end gate. While the gate is closed, Update adds to an opening progress each frame
 * and widens the door and the two obstacles. Effects start at 20 percent, and GateOpened fires at
 * full progress. When the born player reaches the door at normal game speed, Die starts
 * DoGateTransition, which does the following in order: it swaps in a PlayerGateController, freezes
 * game speed, dims the scene, closes the gate, spawns win points, flies the collected dots into
 * them, restores the old controller and triggers the next level. A skip counter, raised by input
 * once skipping is allowed, speeds up or ends each stage. The fields dots, winPoints,
 * initialPosition and targetPosition carry state between these coroutines.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Gate : MonoBehaviour {

    /// <summary>
    /// Set in Awake, so the most recently woken gate overwrites any earlier one.
    /// </summary>
    public static Gate currentInstance;
	private const float lensFlareRampUpDuration = 0.5f;
	private const float gateCloseTime = 0.4f;
	private const float blackBackgroundFadeOutDuration = 0.4f;
	private const float gateDuration = 1f;
	private const float dimRestOfSceneDuration = 0.2f;
	/// <summary>
	/// Seconds the filled win points stay on screen before an automatic skip; tripled on tutorial
	/// levels when longerPauseOnFirstLevels is set.
	/// </summary>
	private const float waitForPressTime = 1.9f;
	private const float flashParticleFadeOutOnGateTouch = 0.5f;
	private const float fadeMissedDotsDuration = 0.5f;
	private const float dotMovementOffset = 1f;
	/// <summary>
	/// Wait between spawning consecutive emission dots and between releasing consecutive speed
	/// points.
	/// </summary>
	private const float dotSpawnInterval = 0.09f;
	private const float collectableFadeInInterval = 0.5f;
	private const float speedPointFlightTime = 0.4f;
	private const float dimSceneDuration = 0.6f;
	/// <summary>
	/// Given to each non-centered emission dot as its wait before moving, and waited once more
	/// after all dots are spawned.
	/// </summary>
	private const float gateEmissionFlightWaitTime = 0.75f;

	#region Level End Units

	/// <summary>
	/// Becomes true once normalized progress reaches 1; after that, Update stops driving the
	/// opening animation.
	/// </summary>
	private bool gateOpened = false;
	public static event Callback GateOpened;
	public static event Callback GateTouched;

	/// <summary>
	/// Keeps TriggerEffects to a single run per gate.
	/// </summary>
	private bool effectsTriggered = false;
	public GameObject gateEffectPrefab = null;
	[HideInInspector]
	public GameObject gateEffect = null;

	public GameObject gateLensFlaresMaskPrefab = null;
	private GameObject gateLensFlaresMask = null;

	/// <summary>
	/// Set by SetLensFlaresOrigin; from then on, Update re-aims the flares whenever the gate moves
	/// while the game is alive.
	/// </summary>
	private bool showLensFlares = false;
	private Vector3 lastPosition = Vector3.zero;

	public GameObject door = null;
	public GameObject leftObstacle = null;
	public GameObject rightObstacle = null;
	public GameObject leftObstacleBlackCircle = null;
	public GameObject rightObstacleBlackCircle = null;
	/// <summary>
	/// Accumulated seconds of opening; Update divides this by gateOpenTime to get a value from 0 to
	/// 1.
	/// </summary>
	private float gateOpenProgress = 0;
	/// <summary>
	/// Set in Die, so later touches cannot start a second transition.
	/// </summary>
	private bool triggered = false;

	public float bloomIntensity = 1;
	public float gateEffectsDuration = 3;
	public float gateOpenTime = 0.5f;
	public float obstacleWidth = 0.9f;
	public float doorWidth = 2f;
	public float doorHorizontalScale = 105;
	public float doorGlowWidth = 1.9f;
	public Material portalMaterial = null;

	/// <summary>
	/// Stays false until the transition reaches the dimming stage, so earlier clicks do not raise
	/// the skip counter.
	/// </summary>
	private bool allowSkipAnimation = false;
	public AnimationCurve flashAnimationCurve = null;
	private PlayerGateController pgc = null;
    public float gateFlashTimeOnEnter = 0.4F;

    public float winPointsMoveDuration = 0.5f;
    public float gateMovementOutOfBadAreaDuration = 0.5f;
	/// <summary>
	/// Normalized screen rectangle (0 to 1 on both axes); the default spans x 0.3 to 0.7 and y 0.35
	/// to 0.65.
	/// </summary>
	public Rect badAreaInside = new Rect(0.3f, 0.35f, 0.4f, 0.3f);
	public Rect goodArea = new Rect(0.1f, 0.1f, 0.8f, 0.8f);
    /// <summary>
    /// When true, input does not skip and the final wait lasts 10000 seconds, so only an outside
    /// call to SkipAnimation ends it.
    /// </summary>
    public static bool showMenuIconOnLevelFinish = false;
	public float winPointsFadeOutSpeed = 0.3f;
	public float winPointsFadeOutDelay = 0.7f;
    public float dotFadeOutDuration = 0.3f;

    public float gateGlowSpeed = 1.5f;
    public static bool longerPauseOnFirstLevels = false;

    public bool showWinPoints = true;
    public float movementTowardsNextStartAreaSpeed = 2;

    private List<SpriteRenderer> dotRenderers = null;

    public AnimationCurve movementAnimationCurve = null;

    /// <summary>
    /// Shared lerp endpoints read by MoveGate; every mover sets both before it starts.
    /// </summary>
    private Vector3 initialPosition = Vector3.zero;
    private Vector3 targetPosition = Vector3.zero;

	[System.Serializable]
	public class WinPointsSettings
	{
		public GameObject prefab;
		/// <summary>
		/// Seconds the win points take to spread from the gate centre to their ring positions.
		/// </summary>
		public float lerpDuration = 3;
		public float distance = 2;
	}
	public WinPointsSettings winPointSettings = new WinPointsSettings();

	public AnimationCurve glowCurve = null;
	[HideInInspector]
	public List<GameObject> winPoints = null;
	private GameObject winPointsContainer = null;

	[System.Serializable]
	public class DotEmissionBehaviour
	{
		/// <summary>
		/// Chooses where emission dots spawn: the world origin, the dot's starting position, or the
		/// position where it was collected.
		/// </summary>
		public enum Type { Center, InitialPosition, CollectedPosition };
		public Type type = Type.InitialPosition;
		public float fadeInDurationIfCentered = 0.05f;
	};
	/// <summary>
	/// Static, so every gate shares the same emission mode.
	/// </summary>
	public static DotEmissionBehaviour dotEmissionBehaviour = new DotEmissionBehaviour();
	/// <summary>
	/// Created in DoGateTransition; it holds the foreground collectables, the speed points and the
	/// spawned emission dots.
	/// </summary>
	private List<GameObject> dots = null;
	public GateEmissionDot emissionDot;
	public GateEmissionDot emissionCollectable;
	public Material colorReplacementMaterial = null;

	private IPlayerController currentPlayerController = null;
	#endregion

	void Awake()
	{
        currentInstance = this;
		leftObstacle.SetActive (true);
		rightObstacle.SetActive (true);
		// Puts the door and circles on the effect layer by default; SetLensFlaresOrigin re-applies
		// this using the real support flag.
		EffectSupported (true);
		// Replaces the assigned material with a copy, so the glow colour read later belongs to
		// this gate only.
		colorReplacementMaterial = new Material (colorReplacementMaterial);
	}

	void Start()
	{
		// Subscribes to the door child's stay trigger, so a player still inside the door also
		// counts as reaching the gate.
		OnTriggerStayRemoteCallback gateCollider = door.GetComponentInChildren<OnTriggerStayRemoteCallback>();
		if (gateCollider)
		{
            gateCollider.OnTriggerStay2DCallback += GateReachedByPlayer;
		}

		AudioManager.instance.PlaySound3D (SoundEvents.gateAppear, transform.position);
	}

	void Update() 
	{
        if(!gateOpened)
		{
			// Computed before the increment, so each frame draws the previous frame's progress.
			// For example, with gateOpenTime 0.5 and 0.25 seconds accumulated, this frame draws
			// 0.5.
			float normProgress = Mathf.Min(gateOpenProgress / gateOpenTime, 1);

            // While alive, opening follows the game's own delta time so it respects game speed; in
            // other states it uses real frame time.
            if (Utility.State(GameState.Alive))
            {
				gateOpenProgress += MainScript.instance.CurrentDeltaTime;
            }
			else
				gateOpenProgress += Time.deltaTime;

			OpenOrCloseGate(normProgress);
			// With the default gateOpenTime of 0.5, effects start after about 0.1 seconds.
			if(normProgress >= 0.2f && !effectsTriggered)
				TriggerEffects();
			if(normProgress >= 1)
			{
				gateOpened = true;
				Utility.Trigger(GateOpened);
			}
		}

		// Runs every frame, but a press only counts once allowSkipAnimation is set.
		HandleInput();

		// Re-aims the flares only when the gate actually moved since the previous frame, and only
		// while alive.
		if (showLensFlares && transform.position != lastPosition && Utility.State (GameState.Alive)) 
		{
            SetLensFlareSettings();
		}
		lastPosition = transform.position;
	}

	private void TriggerEffects()
	{
		Utility.Log ("Trigger effects");
		effectsTriggered = true;
		gateEffect = (GameObject)Instantiate(gateEffectPrefab);
		gateEffect.transform.SetParentAndLocalPosition(transform);

		// A duration of zero or less leaves the particles emitting indefinitely.
		if(gateEffectsDuration > 0)
			StartCoroutine(Utility.DoInGameTimeSeconds(gateEffectsDuration, SetEffectsInactive));

		if(MainScript.instance.renderSettings.showLensFlaresOnGate)
			SetLensFlaresOrigin();
	}

	public void SetLensFlaresOrigin()
	{
		FlaresAndBloom flaresBloom = MainScript.instance.renderSettings.LensFlareScript;
        EffectSupported(flaresBloom.effectIsSupported);
        flaresBloom.Activate(lensFlareRampUpDuration, true);
		// Flare intensity is never below 1. A bloomIntensity under 1 is expressed instead by a
		// mask, which gets 1 - bloomIntensity as its transparency; 0.7 gives 0.3.
		flaresBloom.GeneralIntensityMultiplicator = Mathf.Max(1, bloomIntensity);
		if(bloomIntensity < 1)
			CreateLensFlareMask();
		SetLensFlareSettings();
		showLensFlares = true;
	}

	private void CreateLensFlareMask()
	{
		// Creates the mask only once, even if the origin is set again.
		if(!gateLensFlaresMask)
		{
			gateLensFlaresMask = (GameObject)Instantiate(gateLensFlaresMaskPrefab);
			gateLensFlaresMask.transform.SetParentAndLocalPosition(transform);
			gateLensFlaresMask.GetComponent<SpriteRenderer>().SetTransparency(1 - bloomIntensity);
		}
	}

	private void SetLensFlareSettings()
	{
		FlaresAndBloom flaresBloom = MainScript.instance.renderSettings.LensFlareScript;
        // Converts the gate's world position to screen pixels and then divides by the 2D screen
        // size. If that size is 1920 by 1080, the pixel (960, 540) becomes (0.5, 0.5).
        Vector2 screenPoint = (Vector2)MainScript.instance.mainCam.WorldToScreenPoint(transform.position);
        Vector2 screenPosNormalized = new Vector2(screenPoint.x / Utility.ScreenWidth2D, screenPoint.y / Utility.ScreenHeight2D);
        flaresBloom.SetOrigin(screenPosNormalized);
        flaresBloom.SetReverse(-1);
        flaresBloom.includeLensFlareAtSourcePosition = true;
	}

	public void EffectSupported(bool value)
	{
        // True puts the door and both black circles on layer 17; false puts them on the default
        // layer 0.
        int gateLayer = (value == true)?17:0;

        door.layer = gateLayer;
        leftObstacleBlackCircle.layer = gateLayer;
        rightObstacleBlackCircle.layer = gateLayer;
	}

	public void SetEffectsInactive()
	{
		// Expects gateEffect to have been created by TriggerEffects. Setting the emission rate to
		// zero stops new particles but lets existing ones finish.
		ParticleSystem[] pSystems = gateEffect.GetComponentsInChildren<ParticleSystem> ();
		foreach (ParticleSystem ps in pSystems) 
		{
			ps.SetEmissionRate(0);
		}
	}

	private void OpenOrCloseGate(float normProgress)
	{
		// With the defaults doorWidth 2 and obstacleWidth 0.9, this gives 3.8.
		float circleRadius = doorWidth + obstacleWidth * 2;
		// The door stays at zero width until progress passes obstacleWidth / circleRadius (about
		// 0.237). At 0.5, scale is 1.9 - 0.9 = 1; at 1, it is 2.9, which becomes 304.5 after
		// multiplying by doorHorizontalScale.
		float scale = Mathf.Max (circleRadius * normProgress - obstacleWidth, 0);
		
		
		door.transform.localScale = new Vector3(scale * doorHorizontalScale, doorGlowWidth, 1);
		float diameter = normProgress * circleRadius;
						
		// The obstacles move symmetrically outward to plus or minus progress times circleRadius:
		// 1.9 at half progress, 3.8 when fully open.
		leftObstacle.transform.localPosition = new Vector3(-diameter, 0, 0); 
		rightObstacle.transform.localPosition = new Vector3(diameter, 0, 0);
	}

	private void OnDrawGizmos()
	{
		float circleRadius = doorWidth + obstacleWidth * 2;
		// Draws both obstacles at their fully open positions in the editor.
		Gizmos.DrawWireSphere(transform.TransformPoint(circleRadius, 0, 0), obstacleWidth);
		Gizmos.DrawWireSphere(transform.TransformPoint(-circleRadius, 0, 0), obstacleWidth);
	}

    private void OnTriggerEnter2D(Collider2D other)
	{
        GateReachedByPlayer(other);
	}

    private void OnCollisionEnter2D(Collision2D other)
    {
		// Same checks and reaction as GateReachedByPlayer, but for a solid collision rather than a
		// trigger.
		if (other.gameObject.tag == "Player" && Player.instance.born && !triggered) 
		{
			if (MainScript.instance.GameSpeedNormalized != 1) 
				return;

			Utility.Trigger (GateTouched);
			AudioManager.instance.PlaySound3D (SoundEvents.gateTouch, transform.position);
			AudioManager.instance.FadeOutSound (SoundEvents.gateOpen);
			Die();
		}
    }

    public void GateReachedByPlayer(Collider2D other)
    {
		// Accepts only the born player, and only before the transition has started.
		if (other.tag == "Player" && Player.instance.born && !triggered)
        {
			// Ignored unless the game runs at normal speed; the stay callback keeps retrying on
			// later frames.
			if (MainScript.instance.GameSpeedNormalized != 1) 
				return;
			
			Utility.Trigger (GateTouched);
			AudioManager.instance.PlaySound3D (SoundEvents.gateTouch, transform.position);
			AudioManager.instance.FadeOutSound (SoundEvents.gateOpen);
            Die();
		}
	}

	private void Die()
	{
		Player.instance.InterpolateActionCircle();
		// Set before the coroutine starts, so more contacts in the same frame are ignored.
		triggered = true;
		Utility.Log ("Time needed: " + MainScript.instance.CurrentGameTime);
		
		StartCoroutine(DoGateTransition());
        
    }

	/// <summary>
	/// Skip level: 0 means not skipped, 1 after the first skip, 2 after the second. Each press adds
	/// 1, and WaitForSecondsIfNotSkipped can also add 1 when it ends.
	/// </summary>
	int skipAnimation { get; set; }

	public void SkipAnimation()
	{
		// Hides the player immediately whenever a skip is registered.
		Player.instance.PlayerTransparency = 0;
		skipAnimation++;
	}

	private bool SkipButtonPressed()
	{
		if(Input.GetKeyDown(KeyCode.Escape) || Input.GetMouseButtonDown(0) ||Input.GetKeyDown(KeyCode.Space) || TVOSController.ClickDown || TVOSController.MenuClickDown)
			return true;
		else	
			return false;
	}

	private void HandleInput()
	{
		if(allowSkipAnimation)
		{
			if(SkipButtonPressed())
			{
				AudioManager.instance.PlaySound(SoundEvents.levelSelect, false);
                // In menu-icon mode the press only plays a sound and does not advance the skip
                // level.
                if(!showMenuIconOnLevelFinish)
				    SkipAnimation();
			}
		}
	}

	IEnumerator FlashGate()
	{
        // A flash time of zero skips the flash entirely.
        if (gateFlashTimeOnEnter != 0)
        {
            float timeElapsed = 0;
            while (timeElapsed < gateFlashTimeOnEnter)
            {
                timeElapsed += Time.deltaTime;
                float progress = Mathf.Min(1, timeElapsed / gateFlashTimeOnEnter);
                float strength = flashAnimationCurve.Evaluate(progress);
                // Accessing material gives this renderer its own material instance, so only this
                // door flashes.
                door.GetComponent<Renderer>().material.SetFloat("_Strength", strength);
                yield return null;
            }
        }
	}

    void FadeOutGateFlashParticles()
    {
        // Collected once at the start; the null check covers particles destroyed during the 0.5
        // second fade.
        AdaptParticlesToGameSpeed[] particles = gameObject.GetComponentsInChildren<AdaptParticlesToGameSpeed>();
		Utility.ProgressAction action = delegate(float progress) {
            foreach (AdaptParticlesToGameSpeed particle in particles)
            {
				if (particle != null)
                  	particle.transparencyMultiplicator = 1 - progress;
            }
        };
		StartCoroutine(Utility.ProgressOverTime(action, flashParticleFadeOutOnGateTouch));
    }

	private IEnumerator DoGateTransition()
	{
		HapticFeedback.GateReached ();
		GetComponent<SpawnBehaviour> ().enabled = false;
		MainScript.instance.GameState = GameState.Winning;
		MainScript.instance.GameTransparency = 1;
		// Game speed is 0 from here on, so the stage timings below use real frame time and still
		// advance.
		MainScript.instance.GameSpeed = 0;

		// The gate controller replaces the player's controller; its Start is called directly so it
		// is set up in this same frame.
		pgc = Player.instance.gameObject.AddComponent<PlayerGateController>();
		pgc.gate = gameObject;
		pgc.duration = gateDuration;
		pgc.portalMaterial = portalMaterial;
		// The previous controller is kept so ResetController or OnDestroy can restore it.
		currentPlayerController = Player.instance.PlayerController;
		Player.instance.PlayerController = pgc;
        pgc.Start();
		Player.instance.SetOnSpring(false);
		
		yield return null;
		
		MainScript.instance.InTransition = true;

		MainScript.instance.SaveLevelProgression();
        if(GameCenter.instance)
            GameCenter.instance.SubmitNumberOfStars();

		MainScript.instance.renderSettings.LensFlareScript.dependOnGameSpeed = DependOnGameSpeed.None;
		// Must exist before BringCollectablesToForeground and EmitCollectedDots add to it.
		dots = new List<GameObject>();
		
		AudioManager.instance.TriggerSoundEvent (SoundEvents.levelFinishedEvent, Player.instance.transform.position);
        FadeOutGateFlashParticles();
        StartCoroutine (FlashGate ());
        
        ScreenshotCamera.instance.TakeScreenshot();
        
        yield return null;

        IconHandler.showIcons = true;
        FogEffect fog = gameObject.AddComponent<FogEffect>();
        BringCollectablesToForeground ();
		
		pgc.gateTransitionEnabled = true;
		
        // Presses are counted from this point on.
        allowSkipAnimation = true;

        yield return StartCoroutine (fog.DimScene (transform, dimSceneDuration));
        // Holds for gateDuration (1 second) or until the first skip.
        yield return StartCoroutine (WaitForSecondsIfNotSkipped(gateDuration, false, 1));
		
		yield return StartCoroutine (DoCloseGate ());

        // In Center mode, the obstacles join the gate sorting layer before the rest of the scene
        // is dimmed.
        if (dotEmissionBehaviour.type == DotEmissionBehaviour.Type.Center)
            SetGateToForeground();

		yield return StartCoroutine (fog.DimRestOfScene (transform, dimRestOfSceneDuration));

		Player.instance.PlayerTransparency = 0;
		SetEffectsInactive ();

		yield return null;

        if (dotEmissionBehaviour.type == DotEmissionBehaviour.Type.Center)
            yield return StartCoroutine(MoveGateToScreenCenter());

        // The gate ends at the world origin in every mode, which is also where Center-mode dots
        // spawn.
        transform.position = Vector3.zero;

		// Fades only the dots collected so far; speed points and emission dots are added to the
		// list afterwards.
		FadeOutDots ();
		
		if(showWinPoints)
		{
			yield return StartCoroutine(CreateWinPoints());
			yield return StartCoroutine(EmitCollectedDots());

			if(!showMenuIconOnLevelFinish)
                {
                    // The pause is waitForPressTime (1.9 seconds), or 5.7 seconds on a tutorial
                    // level with longerPauseOnFirstLevels. A second skip ends it early, and the
                    // skip level is raised afterwards.
                    float multiplicator = 1;
				if (longerPauseOnFirstLevels && MainScript.instance.CurrentLevelIcon.isTutorialLevel)
					multiplicator = 3;
                    yield return StartCoroutine(WaitForSecondsIfNotSkipped(waitForPressTime * multiplicator, true, 2));
                    }
			else
			{
				yield return StartCoroutine(WaitForSecondsIfNotSkipped(10000, true, 2));
			}            
        }
        IconHandler.showIcons = false;  
		
		// Fills the earned win points straight away, in case skipping cut their animation short.
		FadeInUnfinishedWinPoints ();

		AudioManager.instance.TriggerSoundEvent (SoundEvents.fingerReleasedEvent, transform.position);
		AudioManager.instance.PlaySound3D (SoundEvents.gateTransition, transform.position);

		// Hands control back before the next level is triggered.
		ResetController ();
		
		MainScript.instance.TriggerNextLevel(false);
        

        // Relies on winPointsContainer, which CreateWinPoints created.
        MoveWinPointsToLevelIconPosition();
        
        // Reparents the gate under the level selection menu and flattens its z to 0.
        transform.parent = LevelSelectionCreator.Instance.menu.transform;
        transform.position = new Vector3(transform.position.x, transform.position.y, 0);
        // Outside Center mode, the gate's own sprite is made fully transparent.
        if(dotEmissionBehaviour.type != DotEmissionBehaviour.Type.Center)
            GetComponent<SpriteRenderer>().SetTransparency(0);

        yield return StartCoroutine(fog.FadeOutBlackBackground(blackBackgroundFadeOutDuration));

		SetWinPointContainersActive (true);
	}

    void SetGateToForeground()
    {
        leftObstacle.GetComponent<SpriteRenderer>().sortingLayerName = SortingLayers.Gate;
        rightObstacle.GetComponent<SpriteRenderer>().sortingLayerName = SortingLayers.Gate;
    }

	public void Destroy () {
		Destroy(gameObject);
	}

	/// <summary>
	/// Shows or hides the current level icon's win point container, if it has one.
	/// </summary>
	private void SetWinPointContainersActive(bool val = true)
	{
		LevelIcon currentLevelIcon = MainScript.instance.CurrentLevelIcon;
		if(currentLevelIcon.winPointsContainer)
		{
			currentLevelIcon.winPointsContainer.SetActive (val);
		}
	}

	private void MoveWinPointsToLevelIconPosition()
	{
		MainScript.instance.CurrentLevelIcon.CreateWinPoints ();
		Vector3 initialScale = winPointsContainer.transform.localScale;
		// The ratio of the icon's ring radius to the gate's ring radius gives the target scale.
		// For example, 0.5 against 2 gives 0.25, so the container shrinks to a quarter of its
		// size.
		float circleRadius = Vector3.Distance (winPointsContainer.transform.GetChild (0).position, winPointsContainer.transform.position);
		float newCircleRadius = Vector3.Distance (MainScript.instance.CurrentLevelIcon.winPoints [0].transform.position, winPointsContainer.transform.position);
		float winPointsSizeIncrease = newCircleRadius / circleRadius;

		// The icon's own win points stay hidden during the zoom and are shown again by the
		// completion callback.
		SetWinPointContainersActive (false);

		Utility.ProgressAction action = delegate(float progress) 
		{
			// Each progress value is reshaped by the level selection zoom curve before scaling.
			progress = LevelSelectionCreator.Instance.levelSelection.zoomCurve.Evaluate(progress);

			winPointsContainer.transform.localScale = initialScale * Mathf.Lerp (1, winPointsSizeIncrease, progress);
        };
        
		StartCoroutine(Utility.ProgressOverTime(action, winPointsMoveDuration, 0, delegate()
        {
            SetWinPointContainersActive(true);
        }));
    }

    private void UpdateDotTransparency(float progress)
    {
        foreach (SpriteRenderer dotRenderer in dotRenderers)
        {
            // Writes to the shared material, so every renderer that uses it changes, not only
            // these dots.
            dotRenderer.sharedMaterial.SetFloat("_Strength", progress);
        }
    }

    private void BringCollectablesToForeground()
    {
        // Gathers both collectable dots and collectables; any whose name contains "gate" (in any
        // letter case) is skipped.
        List<GameObject> collectables = new List<GameObject>(GameObject.FindGameObjectsWithTag(Tags.CollectableDot));
        collectables.AddRange(GameObject.FindGameObjectsWithTag(Tags.Collectable));
        dotRenderers = new List<SpriteRenderer>();
        foreach (GameObject coll in collectables)
        {
            if (coll.name.ToLower().Contains("gate"))
                continue;
            SpriteRenderer sp = coll.GetComponent<SpriteRenderer>();
            sp.sortingLayerName = SortingLayers.Foreground;
            // Each kept sprite moves to the foreground and fades its glow to this gate's
            // replacement glow colour over 0.5 seconds.
            StartCoroutine(sp.GetComponent<SpriteRenderer>().DoFadeGlowToColor(colorReplacementMaterial.GetColor("_GlowColor"), collectableFadeInInterval));
            dotRenderers.Add(sp);
            dots.Add(coll);
        }
    }

	private void MoveGate(float progress)
	{
		// The animation curve reshapes progress before lerping between the shared endpoints.
		transform.position = Vector3.Lerp(initialPosition, targetPosition, movementAnimationCurve.Evaluate(progress));
	}

	public IEnumerator MoveGateOutOfBadAreas()
    {
		Vector2 screenPoint = (Vector2)MainScript.instance.mainCam.WorldToScreenPoint(transform.position);
		// The gate's screen position is pushed out of the bad areas and then converted back to
		// world space.
		Vector2 target = (Vector2)MainScript.instance.mainCam.ScreenToWorldPoint(BadAreaTest(screenPoint));
		targetPosition = target;
		initialPosition = transform.position;
        // Moves only when the corrected target differs in x or y from the current position.
        if (target != (Vector2)transform.position)
        {
			Utility.ProgressAction action = MoveGate;
			yield return StartCoroutine(Utility.ProgressOverTime(action, gateMovementOutOfBadAreaDuration));
        }
    }

    private IEnumerator DoMoveGate()
    {
        float progress = 0;
        while (progress < 1)
        {
            // A skip doubles the step each frame, so the default 0.5 second move takes 0.25
            // seconds.
            progress += Time.deltaTime / gateMovementOutOfBadAreaDuration;
			if(TestIfAnimationIsSkipped >= 1)
				progress += Time.deltaTime / gateMovementOutOfBadAreaDuration;
			
            progress = Mathf.Min(1, progress);
            MoveGate(progress);
            yield return null;
        }
    }

	public IEnumerator MoveGateToScreenCenter()
	{
		targetPosition = Vector3.zero;
		initialPosition = transform.position;
        yield return StartCoroutine(DoMoveGate());
    }

    private Vector2 BadAreaTest(Vector2 screenPos)
    {
        // Worked example on a 1000 by 1000 screen. (500, 550) normalizes to (0.5, 0.55), which
        // lies inside the bad area; since y is at least 0.5, it is pushed to the top edge, giving
        // (500, 650).
        Vector2 screenPosNormalized = new Vector2(screenPos.x / Screen.width, screenPos.y / Screen.height);
        if (badAreaInside.Contains(screenPosNormalized))
        {
            float insideY = screenPosNormalized.y >= 0.5f ? badAreaInside.y + badAreaInside.height : badAreaInside.y;
            return new Vector2(screenPos.x, insideY * Screen.height);
        }
        if (!goodArea.Contains(screenPosNormalized))
        {
            // Points outside the good area are clamped to its nearest edges. (50, 950) normalizes
            // to (0.05, 0.95), which becomes (0.1, 0.9), giving (100, 900).
            float normPosX = screenPosNormalized.x > 0.5f ? Mathf.Min(screenPosNormalized.x, goodArea.x + goodArea.width) : Mathf.Max(screenPosNormalized.x, goodArea.x);
            float normPosY = screenPosNormalized.y > 0.5f ? Mathf.Min(screenPosNormalized.y, goodArea.y + goodArea.height) : Mathf.Max(screenPosNormalized.y, goodArea.y);
            return new Vector2(normPosX * Screen.width, normPosY * Screen.height);
        }
        return new Vector2(screenPos.x, screenPos.y);
    }

	public void SkipLevelTransition()
	{
        // Destruction takes effect at the end of the frame, so the level trigger below still runs;
        // OnDestroy then restores the controller.
        Destroy(gameObject);
        MainScript.instance.TriggerNextLevel(true);
	}

	private IEnumerator DoGateGlow()
	{
        float initialScale = leftObstacle.transform.localScale.x;
		
        float timeElapsed = 0;
		bool gateGlowCycleFinished = false;
        // Keeps glowing until a skip has happened and the curve value lies within one frame's
        // delta of the raw cycle.
        while (TestIfAnimationIsSkipped == 0 || !gateGlowCycleFinished)
		{
            // The cosine maps elapsed time to a value between 0 and 1, starting at 1.
            float cycle = Mathf.Cos(timeElapsed * gateGlowSpeed) * 0.5f + 0.5f;

            float factor = glowCurve.Evaluate (cycle);
            ShowGateGlow(factor, initialScale);

			gateGlowCycleFinished = Mathf.Abs(factor - cycle) < Time.deltaTime;

			timeElapsed += Time.deltaTime;
			yield return null;
		}
	}

	private void ShowGateGlow(float factor, float initialScale)
	{
		SetObjectGlow (leftObstacle, factor, initialScale);
		SetObjectGlow (rightObstacle, factor, initialScale);
	}
	
	private void DeleteHiddenWinPoints()
	{
		// Removes and destroys every win point whose renderer is disabled.
		winPoints.RemoveAll(obj => 
		{
			bool toBeDeleted = !obj.GetComponent<SpriteRenderer>().enabled;
			if(toBeDeleted)
				Destroy (obj);
			return toBeDeleted;
		});
	}
	
    private void FadeInUnfinishedWinPoints()
	{
		// WinPoint.Calculate() must not exceed winPoints.Count; each earned point is filled with
		// winPointsFadeOutSpeed / 3, which is 0.1 with the default.
		for(int i = 0; i < WinPoint.Calculate(); i++)
        {
			winPoints[i].GetComponent<WinPoint>().Fill(true, winPointsFadeOutSpeed / 3f);
		}
	}

	private void FadeOutDots()
	{
		foreach(GameObject dot in dots)
		{
			// Skips entries whose objects were already destroyed.
			if(!dot)
				continue;
			
			StartCoroutine(dot.GetComponent<SpriteRenderer>().DoFadeOut(dotFadeOutDuration, false));
		}
	}
	
	private void ResetController()
    {
        // Restores the controller only if one was saved, which happens only after DoGateTransition
        // has started.
        if (currentPlayerController != null)
        {
            Player.instance.PlayerController = currentPlayerController;
            Destroy(pgc);
        }
	}

    IEnumerator WaitForSecondsIfNotSkipped(float time, bool skipAfterwards, int skip = 1)
	{
        float timeElapsed = 0;
		// Counts real frame time. For example, with skip 1, a 1 second wait ends on the frame
		// after the first press.
		while (timeElapsed < time) 
		{
			timeElapsed += Time.deltaTime;
			if(TestIfAnimationIsSkipped >= skip)
				break;
			yield return null;
		}
        // When set, ending the wait for either reason raises the skip level by one.
        if (skipAfterwards)
            SkipAnimation();
	}
	
    void SetObjectGlow(GameObject obj, float factor, float initialScale)
	{
		obj.GetComponent<Renderer>().material.SetFloat("_GlowStrength", factor);
        // Scales the object uniformly to factor times its starting x scale.
        obj.transform.localScale = Utility.SingleValue(factor * initialScale);
	}

	private IEnumerator MoveGateToNextStartArea()
	{
		initialPosition = transform.position;
		targetPosition = MainScript.instance.GetStartAreaPos (MainScript.instance.GetNextLevel ());
		Utility.ProgressAction action = MoveGate;
		// movementTowardsNextStartAreaSpeed is passed as the duration of the move.
		yield return StartCoroutine(Utility.ProgressOverTime(action, movementTowardsNextStartAreaSpeed));
	}

	IEnumerator CreateWinPoints()
	{
		winPoints = new List<GameObject>();
		winPointsContainer = new GameObject ("WinPointsContainer");
		winPointsContainer.transform.parent = this.transform;
		winPointsContainer.transform.localPosition = Vector3.zero;
		// Every win point starts at the gate centre inside a fresh container; index 4 is flagged
		// as the fifth star.
		for(int i = 0; i < WinPoint.numberOfWinPoints; i++)
		{
            GameObject winPoint = (GameObject)Instantiate(winPointSettings.prefab, transform.position, Quaternion.identity);

			winPoint.transform.parent = winPointsContainer.transform;

			if(i == 4)
				winPoint.GetComponent<WinPoint>().fifthStar = true;
			
			winPoints.Add (winPoint);
		}

		
		float timeElapsed = 0;
		
		float progress = 0;
		while(timeElapsed < winPointSettings.lerpDuration)
		{
			timeElapsed += Time.deltaTime;
			// At skip level 1, each frame adds four times its delta, so the default 3 second
			// spread takes 0.75 seconds; skip level 2 jumps straight to the final positions.
			if(TestIfAnimationIsSkipped == 1)
				timeElapsed += Time.deltaTime * 3;
			if(TestIfAnimationIsSkipped == 2)
				break;
			progress = timeElapsed / winPointSettings.lerpDuration;
			SetWinPointsPosition(progress);

			yield return null;
		}
		
		SetWinPointsPosition(1);
	}

	private void SetWinPointsPosition(float progress)
	{
		int i = 0;
		foreach(GameObject winPoint in winPoints)
		{
			// Centres the indices around zero; with five points, the values are -2, -1, 0, 1 and
			// 2.
			float circleMultiplicator = -(winPoints.Count/2f - 0.5f) + i;

            winPoint.transform.rotation = Quaternion.Euler(new Vector3(0, 0, -circleMultiplicator * LevelSelectionCreator.Instance.winPointSettings.rotationFactor));
			// Each point's target lies distance units along its rotated up axis; dividing by its
			// own x scale cancels that scale inside TransformPoint.
			Vector3 targetPosition = winPoint.transform.TransformPoint(new Vector3(0, winPointSettings.distance / winPoint.transform.localScale.x, 0));
			
			// Vector3.Lerp clamps progress, so values slightly above 1 land exactly on the target.
			winPoint.transform.position = Vector3.Lerp(transform.position, targetPosition, progress);
			i++;
		}
	}

	public int TestIfAnimationIsSkipped{
		get {
			return skipAnimation;
		}
	}

	void OnDestroy()
	{
		// Destruction also restores the player's previous controller.
		LevelIcon.UpdateTransition ();
		ResetController ();
	}

	IEnumerator EmitCollectedDots()
	{
		// factor counts filled win points; its whole part selects the target win point, and
		// decimalPlaces holds the fraction.
		float factor = 0;
		float decimalPlaces = 0;
		foreach(GameObject sp in SpeedPoints.instance.CurrentSpeedPoints)
		{
			dots.Add (sp);
		}

		int i;
		for(i = 0; i < Player.instance.collectedDots.Count; i++)
        {
			// A second skip stops spawning; the dots already sent keep flying.
			if(TestIfAnimationIsSkipped > 1)
				break;

			Player.CollectedDotInfo dotInfo = Player.instance.collectedDots[i];
			// Collectables use their own prefab except in Center mode.
			GameObject toBeInstantiated = dotInfo.isCollectable && dotEmissionBehaviour.type != DotEmissionBehaviour.Type.Center? emissionCollectable.gameObject: emissionDot.gameObject;
			// In Center mode, dots spawn at the world origin, where the gate now sits.
			Vector3 dotPosition = Vector3.zero;
			if(dotEmissionBehaviour.type == DotEmissionBehaviour.Type.InitialPosition)
				dotPosition = dotInfo.initialPosition;
			else if (dotEmissionBehaviour.type == DotEmissionBehaviour.Type.CollectedPosition)
				dotPosition = dotInfo.collectedPosition;
			
			GameObject dot = (GameObject)Instantiate(toBeInstantiated, dotPosition, Quaternion.identity);
			
			GateEmissionDot ged = dot.GetComponent<GateEmissionDot> ();
			ged.target = winPoints[Mathf.FloorToInt(factor)];
			ged.winPointFactor = decimalPlaces;
			ged.flightCurve = dotEmissionBehaviour.type != DotEmissionBehaviour.Type.Center? Globals.instance.speedPointMovementCurve: Globals.instance.collectableDotMovementCurve;
			if(dotEmissionBehaviour.type != DotEmissionBehaviour.Type.Center)
			{
				ged.waitTimeUntilMoving = gateEmissionFlightWaitTime;
				ged.collectableDotsStartWithHighSpeed = false;
			}
			else
				ged.fadeInSpeed = dotEmissionBehaviour.fadeInDurationIfCentered;
			dot.GetComponent<SpriteRenderer>().sortingLayerName = SortingLayers.Foreground;
			dot.transform.parent = MainScript.instance.CurrentLevelObject.transform;
			dots.Add (dot);
			
			// With a currentDotFactor of 0.25, the first four dots target winPoints[0] at
			// fractions 0, 0.25, 0.5 and 0.75, and the fifth targets winPoints[1].
			factor += WinPoint.currentDotFactor;
			decimalPlaces = factor - Mathf.Floor (factor);
            
            yield return StartCoroutine(WaitForSecondsIfNotSkipped(dotSpawnInterval, false, 1));
		}

		// Waits for the non-centered dots' shared wait before releasing the speed points.
		if(dotEmissionBehaviour.type != DotEmissionBehaviour.Type.Center)
			yield return StartCoroutine(WaitForSecondsIfNotSkipped(gateEmissionFlightWaitTime, false, 1));

		foreach(GameObject sp in SpeedPoints.instance.CurrentSpeedPoints)
		{
			GateEmissionDot ged = sp.GetComponent<GateEmissionDot> ();
			ged.enabled = true;
			ged.target = winPoints[Mathf.FloorToInt(factor)];
			ged.winPointFactor = decimalPlaces;
			ged.flightCurve = Globals.instance.speedPointMovementCurve;
			// Speed points continue from the same factor, each adding a 1 / max share.
			factor += 1f / SpeedPoints.instance.CurrentMaxNumberOfSpeedPoints;
			decimalPlaces = factor - Mathf.Floor (factor);

            i += 1;

            if(TestIfAnimationIsSkipped > 1)
                break;
            
            // This wait is fixed in length, but the loop still breaks at the second skip.
            yield return new WaitForSeconds(dotSpawnInterval);
		}
		
		// Gives released speed points 0.4 seconds to arrive, unless the first skip comes sooner.
		if(SpeedPoints.instance.CurrentSpeedPoints != null && SpeedPoints.instance.CurrentSpeedPoints.Count > 0)
			yield return StartCoroutine(WaitForSecondsIfNotSkipped(speedPointFlightTime, false, 1));
	}

	private IEnumerator DoCloseGate()
	{
		// Normally closes in gateCloseTime (0.4 seconds). Once skipped, each frame subtracts twice
		// the usual step before drawing and twice again after it, closing in about 0.1 seconds.
		float normProgress = 1;
        
        float multiplicator = 1;
		while (normProgress > 0) 
		{
			if(TestIfAnimationIsSkipped >= 1)
				multiplicator = 2;
			normProgress -= Time.deltaTime * multiplicator/ gateCloseTime;
			normProgress = Mathf.Max(0, normProgress);
			OpenOrCloseGate(normProgress);
			
			if(TestIfAnimationIsSkipped >= 1)
				normProgress -= Time.deltaTime * 2/ gateCloseTime;
			yield return null;
		}
		// Forces the fully closed pose even if the last step went past zero.
		OpenOrCloseGate (0);
	}
}
