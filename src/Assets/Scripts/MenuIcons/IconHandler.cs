/*
 * Drives one on-screen icon. It fades the icon in or out from a hide rule plus the owner's
 * condition, enables the icon's collider only while it is visible, and detects presses by touch,
 * mouse, key or VR gaze. A press squeezes the scale and the release calls OnClick. The list of
 * held icons, the hit colliders and the touching finger id are static and shared by every handler.
 * Awake subscribes to orientation changes, Start caches scale and colliders, and Update runs
 * rotation, transparency, click detection and the press effect each frame.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class IconHandler : MonoBehaviour
{
    public delegate void Callback();
    public delegate bool Condition();

    /// <summary>
    /// Lets a positive pinch trigger this icon while in game with game speed at 0.
    /// </summary>
    public bool pinchInGameTriggersIcon;
    public GUIType guiType;
    public Settings settings;

    public bool linkToRestartIcon, linkToHomeIcon;

    [HideInInspector]
    public float initialRotation;
    float targetRotation;
    public bool rotatesOnScreenOrientationChange = true;

    CircleCollider2D collider2D;
    Collider collider;

    public Callback OnClick;
    public Condition IconCondition;
    public bool disableOnMouseDownInMap;

    float lastRaycastTest = -1f;

    public string soundOnClickBeforeTrigger, soundOnClickAfterTrigger;
    public bool moveIconOutOfPlayerRadius = true;

	Vector3 initialScale;
	public AnimationCurve pingCurve;

	const float iconRotationSpeed = 50f;
    const float compressDuration = 0.15f;
    const float releaseDuration = 0.3f;

    public bool positionDependingOnResolution;

    public bool affectedByShowIcons = true;

    public float iconRadius = 0.5f;

    /// <summary>
    /// Handlers currently held down, shared by all icons. AnyIconClicked reports whether the list
    /// is non-empty.
    /// </summary>
    static List<IconHandler> clickedIcons = new List<IconHandler>();
    /// <summary>
    /// Finger id that began the current icon press, or -1 when no finger owns one.
    /// </summary>
    static int currentIconTouch = -1;
    public static bool showIcons = false;

    /// <summary>
    /// Moves the icon horizontally so its offset from the screen corner stays as it was laid out
    /// for 4:3. For example, at x = 18 on 16:9 the 4:3 corner is at 20, which gives a displacement
    /// of 2. The new corner is at 26.67, so local x becomes 24.67.
    /// </summary>
    void PositionDependingOnResolution()
    {
        float sign = (transform.position.x > 0 ? 1 : -1);
        Vector2 targetPos = new Vector2(sign * MainScript.instance.AspectRatio, 1) * 15f;
        Vector2 defaultPos = new Vector2(sign * 4f/3f, 1) * 15f;
        Vector2 defaultDisplacement = defaultPos - (Vector2)transform.position;
        Vector2 adaptionDisplacement = targetPos - defaultDisplacement;
        transform.localPosition = new Vector3(adaptionDisplacement.x, transform.localPosition.y, transform.localPosition.z);
    }

    void Start()
    {
        initialScale = transform.localScale;
        collider2D = GetComponent<CircleCollider2D>();
        collider = GetComponent<Collider>();
        SetUpVR();

		if (!Player.instance.VrMode && positionDependingOnResolution)
            PositionDependingOnResolution();

		// The fade-in ends at curve time 1, so a curve that is zero there would leave a fully
		// faded-in icon at transparency 0.
		if (settings.animCurve.Evaluate(1f) == 0f)
			Debug.LogError("Anim curve for " + name + " is zero at time 1", this);
	}

    void SetUpVR()
    {
        if (!Player.instance.VrMode)
            return;
        PlayerVRController.instance.OnObjectWatched += VRIconClicked;
    }

    private float _vrTouchProgression = 0f;
    /// <summary>
    /// Accumulated gaze, clamped to 0..1. Reaching 1 calls Trigger and resets the value to 0.
    /// </summary>
    float VrTouchProgression
    {
        get { return _vrTouchProgression; }
        set
        {
            _vrTouchProgression = value;
            _vrTouchProgression = Mathf.Clamp(_vrTouchProgression, 0f, 1f);
            if (_vrTouchProgression >= 1f)
            {
                Trigger();
                _vrTouchProgression = 0f;
            }
        }
    }

    public void VRIconClicked(GameObject obj)
    {
        if (obj == gameObject)
        {
            // Adds half the frame time per watched frame, so about two seconds of gaze in total
            // fires the icon. Looking away does not lower the value.
            VrTouchProgression += Time.deltaTime / 2f;
        }
    }

    /// <summary>
    /// Target angle is targetRotation plus initialRotation. A change in initialRotation since the
    /// last frame, as the gear makes, is applied at once, and only the remaining gap turns at 50
    /// degrees per second. immediately snaps straight to the target.
    /// </summary>
    void UpdateRotation(bool immediately = false)
    {
        if (!rotatesOnScreenOrientationChange)
            return;
        if (transform.localEulerAngles.z != targetRotation + initialRotation)
        {
            if (!immediately)
            {
                if (initialRotation != lastInitialRotation)
                {
                    transform.Rotate(new Vector3(0, 0, initialRotation - lastInitialRotation));
                }
                transform.RotateTowards2D(targetRotation + initialRotation, iconRotationSpeed * Time.deltaTime);
                lastInitialRotation = initialRotation;
            }
            else
                transform.localEulerAngles = new Vector3(0, 0, targetRotation + initialRotation);
        }
    }

    float lastInitialRotation;

    void OnEnable()
    {
        // Snaps so that an icon enabled after an orientation change does not animate into place.
        UpdateRotation(immediately: true);
    }

    float lastClickStarted, lastClickEnded;
    bool clicked;
    static Collider2D[] raycastColliders;
    void Update()
    {
        UpdateRotation();

        if (pinchInGameTriggersIcon && MainScript.instance.InGame && MainScript.instance.GameSpeed == 0f && PinchAndZoom.PinchVal > 0f)
            Trigger();
        
        ChangePositionIfNecessary();
        UpdateIconTransparency();

        // Press detection runs while the icon is clickable, or for offset-mode icons whenever the
        // player has a touch controller.
        if (Clickable || showWhileInOffsetMode && Player.instance.TouchController)
        {
            // A bound key counts only on its GetKeyDown frame, so a key press is held for one
            // frame and released on the next, which fires the click.
            if (RaycastTest() || (key != KeyCode.None && Input.GetKeyDown(key)) || altKey != KeyCode.None && Input.GetKeyDown(altKey))
            {
                // Sounds and the start time are recorded only on the first frame of a press.
                if (!clicked)
                {
                    AudioManager.instance.PlaySound(SoundEvents.uiTouchStart);

                    if (soundOnClickBeforeTrigger != String.Empty)
                        AudioManager.instance.PlaySound(soundOnClickBeforeTrigger);

                    lastClickStarted = Time.time;
                }
                
                if (!clickedIcons.Contains(this))
                    clickedIcons.Add(this);

                clicked = true;
            }
            else if (clicked)
            {
                // The first frame without a press is the release. It removes the icon from the
                // shared list, plays the end sounds, starts the release animation and fires
                // ClickEvent.
                if (clickedIcons.Contains(this))
                    clickedIcons.Remove(this);

                clicked = false;
                AudioManager.instance.PlaySound(SoundEvents.uiTouchEnd);

                if (soundOnClickAfterTrigger != String.Empty)
                    AudioManager.instance.PlaySound(soundOnClickAfterTrigger);

                lastClickEnded = Time.time;
                ClickEvent();
            }
        }
        else if (clickedIcons.Contains(this))
            clickedIcons.Remove(this);                

        HandleClickVisualEffect();
    }

    public static bool AnyIconClicked { get { return clickedIcons.Count > 0; } }

	/// <summary>
	/// While held, scale follows iconTouchCurve over 0.15 s and then keeps its end value; at 0.075
	/// s into a press the curve is at 0.5. After release, iconTouchEndedCurve plays over 0.3 s.
	/// Then scale is restored once and lastClickEnded is set to -1 so the reset does not repeat.
	/// </summary>
	void HandleClickVisualEffect()
	{
        if (clicked)
        {
            float progress = Mathf.Min(1f, (Time.time - lastClickStarted) / compressDuration);
            transform.localScale = initialScale * Globals.instance.iconTouchCurve.Evaluate(progress);
        }
        else if (Time.time - lastClickEnded <= releaseDuration)
        {
            float progress = Mathf.Min(1f, (Time.time - lastClickEnded) / releaseDuration);
            transform.localScale = initialScale * Globals.instance.iconTouchEndedCurve.Evaluate(progress);
        }
        else if (lastClickEnded != -1f)
        {
            transform.localScale = initialScale;
            lastClickEnded = -1f;
        }
    }

    /// <summary>
    /// The guard runs the refresh at most once per frame for each handler. The hit array and finger
    /// id are static, so the first handler to see a touch begin with hits stores them and claims
    /// the finger, and later handlers find the finger taken and reuse those hits. In the editor the
    /// mouse-down frame fills the array and letting go of the button clears it. The clearing
    /// happens even while the menu is shown, but detection then returns false.
    /// </summary>
    bool RaycastTest()
    {
        if (lastRaycastTest != Time.time)
        {
            lastRaycastTest = Time.time;
            if (MainScript.instance.testInEditor)
            {
                if (!InputWrapper.GetMouseButton(0))
                    raycastColliders = null;
            }
            else
            {
                if (Input.touchCount == 0)
                {
                    raycastColliders = null;
                    currentIconTouch = -1;
                }
            }

            if (MainScript.instance.showMenu)
                return false;


            
            if (MainScript.instance.testInEditor)
            {
                if (Input.GetMouseButtonDown(0))
                {
                    Vector2 mousePos = MainScript.instance.mainCam.ScreenToWorldPoint(Input.mousePosition);
                    raycastColliders = Physics2D.OverlapPointAll(mousePos);
                }                
            }
            else
            {
                foreach (Touch t in Input.touches)
                {
                    if (t.phase == TouchPhase.Began && currentIconTouch == -1)
                    {
                        Vector2 mousePos = MainScript.instance.mainCam.ScreenToWorldPoint(t.position);
                        raycastColliders = Physics2D.OverlapPointAll(mousePos);
                        // A touch that hits nothing leaves the finger id at -1, so the next touch
                        // can still claim an icon.
                        if (raycastColliders.Length > 0)
                            currentIconTouch = t.fingerId;
                    }
                    // a lone finger's hit goes the frame after, with touchCount 0, once the player controller has let go of that finger
                    if (t.phase == TouchPhase.Ended && t.fingerId == currentIconTouch && Input.touchCount > 1)
                    {
                        raycastColliders = null;
                        currentIconTouch = -1;
                    }
                }
            }
        }

        // Each handler only checks whether its own object is among the stored hits.
        if (raycastColliders != null && raycastColliders.Length > 0)
        {
            foreach (Collider2D coll in raycastColliders)
            {
                if (coll.gameObject == gameObject)
                    return true;
            }
        }
        return false;
    }

    bool objectDisplaced;
        
	void ChangePositionIfNecessary()
    {
    }

    public KeyCode key, altKey;
    float iconTransparency;
	float fadeInProgress;

    private bool _clickable = false;
	/// <summary>
	/// The collider changes only when the value changes, falling back to a 3D collider when there
	/// is no CircleCollider2D. OverlapPointAll does not return disabled 2D colliders, so a hidden
	/// icon cannot be hit.
	/// </summary>
	bool Clickable
	{
		get { return _clickable; }
		set
		{
			if (value != _clickable)
			{
                _clickable = value;
				if (collider2D)
					collider2D.enabled = value;
				else if (collider)
					collider.enabled = value;
			}
		}
	}

    public GUIContainer guiContainer;
    public bool showWhileInOffsetMode;

	/// <summary>
	/// Returns true to hide. A hidden container or video mode always hides. Game icons hide while
	/// the player controls the game or is not alive; offset-mode icons instead show only while the
	/// touch controller uses offset and no finger is down. LevelSelection icons hide in game. For
	/// any of these types, showIcons can force affected icons to show.
	/// </summary>
	bool HideCondition(GUIType type)
    {
        if (guiContainer && !guiContainer.IsVisible)
            return true;

        if (MainScript.instance.videoMode)
			return true;
        

        bool boolHide = false;

		if (type == GUIType.Game)
		{
            if (showWhileInOffsetMode)
            {
                if (Player.instance.TouchController != null && Player.instance.TouchController.CurrentlyUsingOffset && !Player.instance.TouchController.FingerOnScreen)
                    boolHide = false;
                else
                    boolHide = true;
            }
            else
                boolHide = Player.instance.PlayerControlled;

            boolHide = boolHide || !Utility.State(GameState.Alive);

            if (showIcons && affectedByShowIcons)
                boolHide = false;
        }
        else if (type == GUIType.LevelSelection)
			boolHide = MainScript.instance.InGame;
		else if (type == GUIType.Both)
		{
            float radius = iconRadius;
            var cc = GetComponent<CircleCollider2D>();
            if (cc)
                radius = cc.GetGlobalRadius();

            boolHide = Player.instance.PlayerControlled || !Utility.State(GameState.Alive) && MainScript.instance.InGame;
            
            if (showIcons && affectedByShowIcons)
                boolHide = false;

            boolHide = boolHide && MainScript.instance.InGame;
            boolHide = boolHide || (objectDisplaced && !MainScript.instance.InGame);
        }

		return boolHide;
    }
    
	public bool IconClickable()
	{
        // Uses the same rule as UpdateIconTransparency, without fading. The condition is invoked
        // only when the hide rule has not already hidden the icon.
        return !(HideCondition(guiType) || IconCondition != null && !IconCondition.Invoke());
	}

    float lastFadeProgress;
    float maxFadeInTransparency;
    float maxFadeInProgress;
	void UpdateIconTransparency()
	{
        bool hide = HideCondition(guiType);
        if (!hide && IconCondition != null)
            hide = !IconCondition.Invoke();

        if (hide)
		{
			// fadeInProgress counts seconds from 0 up to fadeInDuration. Hiding runs it down
			// faster by the ratio of fade-in to fade-out duration, so a full fade-out takes
			// fadeOutDuration. With defaults of 3 and 1, it drops 3 per second, from 3 to 0 in 1
			// s.
			fadeInProgress -= Time.deltaTime * (settings.fadeInDuration / settings.fadeOutDuration);

            Clickable = false;
		}
		else
        {
            // During the first level played for the first time, a visible icon neither advances
            // its fade nor becomes clickable.
            if (!MainScript.instance.InFirstLevelForTheFirstTime)
            {
            	fadeInProgress += Time.deltaTime;
                Clickable = true;
            }
		}
		
		fadeInProgress = Mathf.Clamp(fadeInProgress, 0f, settings.fadeInDuration);

        // While rising, transparency follows the curve, and the peak value and progress are
        // remembered.
        if (fadeInProgress > lastFadeProgress)
        {
            iconTransparency = settings.animCurve.Evaluate(fadeInProgress / settings.fadeInDuration);
            maxFadeInTransparency = iconTransparency;
            maxFadeInProgress = fadeInProgress;
        }
        // While falling, transparency scales linearly down from the remembered peak, so an
        // interrupted fade-in fades out from where it stopped. For example, with a peak of 0.8 at
        // 1.5 s, progress 0.75 gives 0.4. Unchanged progress leaves transparency as it was.
        if (fadeInProgress < lastFadeProgress)
        {
            if (maxFadeInProgress > 0f)
                iconTransparency = Mathf.Lerp(0f, maxFadeInTransparency, (fadeInProgress / maxFadeInProgress));
        }
		
		renderer2D.SetTransparency(iconTransparency);
		
        lastFadeProgress = fadeInProgress;
	}

    private SpriteRenderer renderer2D;

    void Awake()
    {
        // The z angle set on the icon becomes the base that orientation rotation is added to.
        initialRotation = transform.localRotation.eulerAngles.z;
        renderer2D = GetComponent<SpriteRenderer>();
        if (rotatesOnScreenOrientationChange)
            DeviceOrientationHandler.Instance.OnDeviceOrientationChanged += OnOrientationChanged;
    }

    /// <summary>
    /// Both landscape orientations keep the icon at 0. Portrait and upside-down portrait turn it by
    /// 90 or 270 degrees, swapped according to which landscape side the screen uses.
    /// </summary>
    void OnOrientationChanged(DeviceOrientation orientation)
    {
        Debug.Log("Screen orientation: " + Screen.orientation + " : " + orientation);
        if (orientation == DeviceOrientation.LandscapeLeft)
        {
            targetRotation = 0f;
        }
        else if (orientation == DeviceOrientation.LandscapeRight)
        {
            targetRotation = 0f; //180f (because playing upside down is not allowed)
        }
        else if (orientation == DeviceOrientation.Portrait)
        {
            targetRotation = (Screen.orientation == ScreenOrientation.LandscapeLeft ? 90 : 270);
        }
        else if (orientation == DeviceOrientation.PortraitUpsideDown)
        {
            targetRotation = (Screen.orientation == ScreenOrientation.LandscapeLeft ? 270 : 90);
        }
    }

    void OnDrawGizmosSelected()
    {
        // Icons with a CircleCollider2D skip this; the others draw iconRadius as a wire sphere.
        if (GetComponent<CircleCollider2D>())
            return;
        Gizmos.color = Color.white;
        Gizmos.DrawWireSphere(transform.position, iconRadius);
    }

    /// <summary>
    /// Does nothing while the icon is not clickable, so keys, pinch and gaze on a hidden icon have
    /// no effect. OnClick must be set, which MenuIcon.Start does.
    /// </summary>
    public void Trigger()
    {        
        if (Clickable)
        {
            HapticFeedback.TouchOnMenuItem();
            OnClick.Invoke();            
        }
    }

    void ClickEvent()
    {
        // With disableOnMouseDownInMap set, a release outside the game does not fire.
        if (!disableOnMouseDownInMap || MainScript.instance.InGame)
            Trigger();
    }

    [Serializable]
	public class Settings
	{
		public AnimationCurve animCurve;
		public float fadeOutDuration = 1f;
		public float fadeInDuration = 3f;

		public Settings Copy()
		{
            return new Settings() { animCurve = animCurve, fadeOutDuration = fadeOutDuration, fadeInDuration = fadeInDuration };
		}
    }
    
    /// <summary>
    /// Scales the icon by pingCurve over pingDuration, then restores the start scale and marks the
    /// ping finished.
    /// </summary>
    IEnumerator VisualFeedback()
    {
        pingCoroutineFinished = false;
		yield return StartCoroutine(Utility.ProgressOverTime(delegate(float progress)
		{
			transform.localScale = initialScale * pingCurve.Evaluate(progress);
		}, pingDuration));
		transform.localScale = initialScale;
        pingCoroutineFinished = true;
	}

    public bool pingOnClick = true;
    bool pingCoroutineFinished = true;
    public float pingDuration = 0.5f;
}
