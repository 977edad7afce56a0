/*
 * Drives one level node on the level-selection map through its Locked, Unlocked and Finished
 * states. It draws the node's icons, the purse dots that show its price, its earned win points and
 * a screenshot preview of the level. Awake registers the icon and subscribes to shared events.
 * Start restores the saved state, and SetIconState then builds the visuals, pays for the level
 * and, on finish, draws connection lines that unlock the next LevelIcons. A locked price is paid
 * by moving dots from the shared PurseDotCreator purse into placeholder dots. Much state is static
 * and shared by all icons: transition bookkeeping, event hubs, display options and the two dot
 * materials.
 */
using UnityEngine;
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using System;
using System.IO;
using UnityEngine.UI;

public partial class LevelIcon : MonoBehaviour {

	/// <summary>
	/// Holds five win point objects once CreateWinPoints has run, and index i is shown when i is
	/// below AchievedWinPoints. winPointOutlines is filled in the same loop, so both lists share
	/// indices and length.
	/// </summary>
	[HideInInspector]
	public List<GameObject> winPoints = new List<GameObject>();
	private List<GameObject> winPointOutlines = new List<GameObject>();

	/// <summary>
	/// Levels that get a connection line and are unlocked when this one finishes. goldUnlockLevels
	/// join them only if the level was won with at least one gold dot.
	/// </summary>
	public List<LevelIcon> unlockLevels = new List<LevelIcon>();
	public List<LevelIcon> goldUnlockLevels = new List<LevelIcon>();

	/// <summary>
	/// True until the end of Awake. SetIconState and the LevelBuy setter test it to skip effects
	/// and colour animations during setup.
	/// </summary>
	private bool awaking = true;
    public float dotAttractionMultiplicator = 1.0f;
    private const float highlightSizeIncrease = 1.2f;
    private const float lerpSpeed = 7.0f;
    private const float winPointsFadeDuration = 1.0f;
	private const float moveCameraOnFlashRedDuration = .5f;
	private const float waitTimeBetweenFlash = .15f;

	private const float winPointScalePingTime = .5f;
    private const float circularOffset = 33f;
    private const float circularRotation = 20f;

	/// <summary>
	/// Glow colour of an unfinished icon that is already paid for. tooFewPointsColor is shown while
	/// the price is still open.
	/// </summary>
	private Color initialGlowColor = new Color(0f, 0.5f, 1f);
	private Color tooFewPointsColor = Color.gray;

	public Material levelPreviewMat;
	public Material levelIconFullPoints;

	private const float levelPreviewHeight = 1.5f;
	private  const float levelPreviewFadeInDuration = 1.4f;

	/// <summary>
	/// Captured once from whichever icon is highlighted first, and Vector3.zero means not yet
	/// captured. The two target scales stay zero until Highlight sets them, and UpdateIconSizes
	/// ignores a zero target.
	/// </summary>
	private Vector3 initialLocalScale;
	private Vector3 targetLocalScaleFinishedIcon;
	private Vector3 targetLocalScaleUnfinishedIcon;

	private const float autoSelectDelay = 2f;

	public int levelInstanceId;

	public const float connectToNextLevelDuration = 1.2f;
	private float targetLocalScaleMultiplier = 1.0f;

	/// <summary>
	/// Most recent icon that became Unlocked. It is cleared again when that same icon finishes.
	/// </summary>
	public static LevelIcon latestUnfinishedLevelIcon;

	public GameObject referencedLevel;

    /// <summary>
    /// Map objects revealed when this level unlocks. Awake puts the MapObjects found on this object
    /// and its children in front of those set in the inspector.
    /// </summary>
    public List<MapObject> referencedMapObjects = new List<MapObject>();

	public List<SpriteRenderer> fadeOutOnZoomIn;

	public float iconsFadeTime = .5f;

	public Worlds world;

	public int unlocksWorld = 0;

	/// <summary>
	/// Optional other icon that must be Finished before this one can be opened; see
	/// LevelFinishedCondition.
	/// </summary>
	public LevelIcon levelFinishedTouchCondition = null;
    /// <summary>
    /// While false, Awake sets requiredWinPoints to zero, and the lock symbol and price glow are
    /// not used.
    /// </summary>
    private bool activateRequirementPoints = false;
	/// <summary>
	/// Guard flags that make the demo-build pruning and the free-level purchase run once per icon.
	/// </summary>
	private bool androidBuildChecked = false;
	private bool checkedIfLevelBought = false;

	private SpriteRenderer renderer2D;
	private IconAnimation ia;

	public int requiredWinPoints;
	public bool goldLevel;
	public bool isFinalLevel;
	public bool isTutorialLevel;
	public bool debug;

	/// <summary>
	/// Runs before Start. It prunes unlock targets outside the build, checks the level id against
	/// the referenced level, registers the icon with LevelSelectionCreator and subscribes to shared
	/// events. The icon's state is not set here; Start does that from the save data.
	/// </summary>
	private void Awake(){
		CheckAndroidDemoBuild();

		// Bind achievements
		if (achievementOnFinishAndroid != string.Empty) achievementLevels[achievementOnFinishAndroid] = this;

		// A level without requirement points costs nothing. SetIconState marks it Bought the first
		// time it is asked for a state other than Locked.
		if(!activateRequirementPoints) requiredWinPoints = 0;

		if((int)world <= 0) Debug.Log("Invalid world id! Please fix!", gameObject);

		// Only logs on a mismatch. UpdateLevelInstanceId is the method that copies the referenced
		// id over.
		if(referencedLevel) {
			if(referencedLevel.GetLevelInstanceId() != levelInstanceId){
				Utility.LogError(name + " has a wrong level instance id");
			}
		}

		// Goes through the setter, which clamps the value and hides vrTouchProgressionIcon, so
		// that object has to be assigned.
		this.VrTouchProgression = 0; // assign 0 to set circular progress bar to 0
        renderer2D = GetComponent<SpriteRenderer>();

		// A second icon with an id that is already registered is not registered again.
		if(!LevelSelectionCreator.Instance.levelIcons.ContainsKey(levelInstanceId)){
			LevelSelectionCreator.Instance.CreateLevelIcon(referencedLevel, unlockLevels, this);
		}

		AddChildrenToReferencedMapIcons();

        // Null entries are dropped here because later loops dereference every element of
        // unlockLevels.
        unlockLevels.RemoveAll(o => o == null);

        // Subscribes to the static WinPointsUpdated event and paints once. The callback returns
        // early until ShowRequiredWinPoints has built the dot container.
        WinPointsUpdated += WinPointsUpdatedCallback;
        WinPointsUpdatedCallback();

        if (isFinalLevel) {
            Credits.OnCreditsEnded += CreditsEnded;
        }

		// From here on, state changes play their effects and animations.
		awaking = false;

		MapSelection.clickEvent += IconTouched;
    }

	/// <summary>
	/// Maps an Android achievement id to the icon that grants it. A second icon with the same id
	/// replaces the first.
	/// </summary>
	public static Dictionary<string, LevelIcon> achievementLevels = new Dictionary<string, LevelIcon>();

	public static event IntCallback OnLevelUnlocked;

	private static bool _isDemoBuild = false;
	/// <summary>
	/// Read-only here. While it is false, IncludedInBuild is true for every icon and no unlock
	/// targets are pruned.
	/// </summary>
	public static bool IsDemoBuild {
		get {
			return _isDemoBuild;
		}
	}

	public static event Callback OnIconStateUpdated;

	private static bool _useFilledLevelIcons = false;
	/// <summary>
	/// Setting a different value raises OnUseFilledLevelIconsChanged for every subscribed icon.
	/// Setting the current value does nothing.
	/// </summary>
	public static bool UseFilledLevelIcons {
		get {
			return _useFilledLevelIcons;
		}
		set{
			if(value != _useFilledLevelIcons){
				_useFilledLevelIcons = value;
				Utility.Trigger(OnUseFilledLevelIconsChanged, value);
			}
		}
	}

	private static event BoolCallback OnUseFilledLevelIconsChanged;

	/// <summary>
	/// Swaps the finished icon sprite, hides its gate_black_circle child while filled icons are
	/// used, and hides or shows the preview. Reading FinishedLevelIcon here creates the finished
	/// icon if it does not exist yet.
	/// </summary>
	private void HandleOnUseFilledLevelIconsChanged(bool value){
		FinishedLevelIcon.GetComponent<SpriteRenderer>().sprite = value ? filledLevelIcon : outlinedLevelIcon;

		Transform blackCircle = FinishedLevelIcon.transform.FindChild("gate_black_circle");

		if(blackCircle){
			blackCircle.gameObject.SetActive(!value);
		}

		if(levelPreview){
			SetLevelPreviewActive(!value);
		}
	}

	/// <summary>
	/// Removes unlock targets that are not part of the build and leaves null entries for the
	/// caller. The flag makes later calls, such as the one from ConnectToUnlockedLevelsImmediately,
	/// do nothing.
	/// </summary>
	private void CheckAndroidDemoBuild () {
		if(androidBuildChecked) return;
		androidBuildChecked = true;
		
		unlockLevels.RemoveAll(l => l != null && !l.IncludedInBuild);
	}

	private IconAnimation _unfinishedLevelIconAnimation;

	/// <summary>
	/// Cached on first read. Reading it goes through UnfinishedLevelIcon, which instantiates the
	/// unfinished icon if it is missing.
	/// </summary>
	private IconAnimation UnfinishedLevelIconAnimation {
		get {
			if(!_unfinishedLevelIconAnimation){
				_unfinishedLevelIconAnimation = UnfinishedLevelIcon.GetComponent<IconAnimation>();
			}

			return _unfinishedLevelIconAnimation;
		}
	}

	/// <summary>
	/// Called every Update to ease each icon's scale toward its target. Each frame closes
	/// Time.deltaTime * 7 of the gap, about 12% at 60 frames per second. The backing fields are
	/// tested so that no icon is created just to be scaled.
	/// </summary>
	private void UpdateIconSizes()
	{
		if(targetLocalScaleFinishedIcon != Vector3.zero && _finishedLevelIcon)
		{
			FinishedLevelIcon.transform.localScale = Vector3.Lerp(FinishedLevelIcon.transform.localScale, targetLocalScaleFinishedIcon, Time.deltaTime * lerpSpeed);
		}

		if(targetLocalScaleUnfinishedIcon != Vector3.zero && _unfinishedLevelIcon)
		{
			UnfinishedLevelIcon.transform.localScale = Vector3.Lerp(UnfinishedLevelIcon.transform.localScale, targetLocalScaleUnfinishedIcon, Time.deltaTime * lerpSpeed);
		}
	}

	/// <summary>
	/// True when no condition icon is set or that icon is Finished. It gates opening the level in
	/// IconTouched, TouchOnMenuItem and CheckIfTouched.
	/// </summary>
	private bool LevelFinishedCondition {
		get {
			return !levelFinishedTouchCondition || levelFinishedTouchCondition.iconState == IconState.Finished;
		}
	}

	public enum LockedIconDisplay {
		Pyramid,
		Circular
	}

	public enum LockedIconSymbol {
		None,
		LockAndCircle,
		LockIcon
	}

	/// <summary>
	/// Static display choices shared by all icons. The first sets how the required purse dots are
	/// laid out in ShowRequiredWinPoints; the second sets which lock symbol the unfinished icon
	/// gets.
	/// </summary>
	public static LockedIconDisplay lockedIconDisplayType = LockedIconDisplay.Circular;
	public static LockedIconSymbol lockIconSymbol = LockedIconSymbol.LockAndCircle;

	/// <summary>
	/// Icons whose unlock transition is running. While the list has any entry, UpdateTransition
	/// keeps MainScript in the transition state.
	/// </summary>
	private static List<LevelIcon> iconsInTransition = new List<LevelIcon>();
	/// <summary>
	/// Added to 1 when the primary button is held during DoConnectToNextLevel, so the default makes
	/// the line animation six times faster.
	/// </summary>
	public static float transitionSpeedUp = 5.0f;

    public static bool showDebugInfoInEditor = true;

	/// <summary>
	/// Set by DoExpelWinPoints while points fly into the purse. DoConnectToUnlockedLevels waits on
	/// it before drawing lines.
	/// </summary>
	public static bool isExpellingWinPoints = false;

	/// <summary>
	/// Restores a saved level as Finished, then applies the current state again. For a Locked icon
	/// the referenced map objects are first hidden at once, and the second call passes the state
	/// guard in SetIconState, which disables the collider. The subscriptions made here are removed
	/// in OnDestroy.
	/// </summary>
	void Start(){
		XMLSaveEntry unlocked = SaveAndLoad.GetSaveEntry(levelInstanceId);
		if(unlocked != null) SetIconState(IconState.Finished);

		if(iconState == IconState.Locked) UnlockReferencedMapObjects(false, true, true);
		SetIconState(iconState);

        LevelSelectionCreator.Instance.OnZoomingOutFully += ZoomingOutFully;
        LevelSelectionCreator.Instance.OnZoomingBackIn += ZoomingBackIn;
		OnSwitchToRectangularLevels += SwitchToRectangularLevels;
		OnUseFilledLevelIconsChanged += HandleOnUseFilledLevelIconsChanged;
	}
	/// <summary>
	/// Determines whether this instance touched on screen
	/// </summary>
	/// <value><c>true</c> if this instance is touched; otherwise, <c>false</c>.</value>
	public bool isTouched
	{
		get; set;
	}

	/// <summary>
	/// Exactly five points switches the finished icon to the levelIconFullPoints shared material.
	/// Five is the number of points CreateWinPoints makes.
	/// </summary>
	public void TestFullPointsAchieved () {
		if(AchievedWinPoints == 5){
			FinishedLevelIcon.GetComponent<SpriteRenderer>().sharedMaterial = levelIconFullPoints;
			FinishedLevelIcon.GetComponent<SpriteRenderer>().ApplySharedMaterial();
		}
	}

	// Expands or shrinks the sprite
	public void Highlight(bool value)
	{
		// A Finished icon grows to 1.2 times the captured scale and glows stronger while
		// highlighted. Releasing it calls ApplySharedMaterial on the renderer and targets the
		// captured scale again. An Unlocked icon instead speeds its IconAnimation by
		// highlightMultiplicator and toggles its glow component. Locked icons are ignored.
		if(iconState == IconState.Finished)
		{
			if(initialLocalScale == Vector3.zero) initialLocalScale = FinishedLevelIcon.transform.localScale;

			SpriteRenderer renderer = FinishedLevelIcon.GetComponent<SpriteRenderer>();

			if(value) {
				renderer.material.SetFloat("_GlowStrength", finishedLevelIconTouchGlowStrength);
			} else {
				renderer.ApplySharedMaterial();
			}

			targetLocalScaleFinishedIcon = (value ? highlightSizeIncrease : 1f) * initialLocalScale;
		}
		else if(iconState == IconState.Unlocked)
		{
			if(initialLocalScale == Vector3.zero) initialLocalScale = UnfinishedLevelIcon.transform.localScale;

			UnfinishedLevelIconAnimation.multiplicator = value ? highlightMultiplicator : 1f;
				
			targetLocalScaleUnfinishedIcon = (value ? highlightSizeIncrease : 1f) * initialLocalScale;

            if(unfinishedLevelIconGlow){
                unfinishedLevelIconGlow.SetHighlighted(value);
            }
        }
	}

	/// <summary>
	/// Fades out the win points, outlines, level preview and required purse dots when the map zooms
	/// fully out, then deactivates them. Unity cannot start coroutines on an inactive object, so an
	/// inactive icon switches them off at once. A locked icon returns early.
	/// </summary>
	void ZoomingOutFully()
	{
		if(iconState == IconState.Locked) return;


		for(int i=0; i<winPoints.Count; i++)
		{
			GameObject winPoint = winPoints[i];
			// winPointOutlines is read with winPoints' indices; CreateWinPoints fills both lists
			// together.
			GameObject winPointOutline = winPointOutlines[i];

            if(gameObject.activeInHierarchy){
                StartCoroutine(Utility.ProgressOverTime(delegate(float progress) {
                    // Taking the minimum keeps a point that is already fainter from being
                    // brightened by the fade-out.
                    winPoint.GetComponent<ParentTransparencyAdopter>().multiplicator = Mathf.Min(1f - progress, winPoint.GetComponent<ParentTransparencyAdopter>().multiplicator );
                    winPointOutline.GetComponent<ParentTransparencyAdopter>().multiplicator = 1f - progress;
                }, winPointsFadeDuration, 0f, delegate() {
                    winPoint.SetActive(false);
                    winPointOutline.SetActive(false);
                }));
            } else {
                winPoint.SetActive(false);
                winPointOutline.SetActive(false);    
            }
		}


		if(levelPreview && levelPreviewPta){
            if(gameObject.activeInHierarchy){
                StartCoroutine(Utility.ProgressOverTime(delegate(float progress){
					levelPreviewPta.multiplicator = 1f - progress;
				}, winPointsFadeDuration, 0f, delegate() {
					SetLevelPreviewActive(false);
				}));
			} else {
				levelPreviewPta.multiplicator = 0;
				SetLevelPreviewActive(false);
			}
		}

		foreach(GameObject dot in requiredPurseDots){
			// Copied into a local so each delegate captures its own dot. The delegates check it
			// again because a dot may be destroyed while it fades, as happens when LevelBuy
			// destroys the purse container.
			GameObject currentDot = dot;

            if(gameObject.activeInHierarchy && currentDot){
                StartCoroutine(Utility.ProgressOverTime(delegate(float progress){
					if(currentDot) currentDot.GetComponent<SpriteRenderer>().SetTransparency(1f - progress);
				}, iconsFadeTime, 0f, delegate() {
                    if(currentDot) currentDot.SetActive(false);
				}));
			} else if(currentDot){
				currentDot.SetActive(false);
			}
		}
	}

    /// <summary>
    /// Reverses ZoomingOutFully with the same check for an active object. Win points reappear up to
    /// AchievedWinPoints, every outline is turned on, and all of them fade from 0 to 1.
    /// </summary>
    void ZoomingBackIn()
    {

		for(int i=0; i<winPoints.Count; i++)
		{
            GameObject winPoint = winPoints[i];
            winPoint.SetActive(i < AchievedWinPoints);

            GameObject winPointOutline = winPointOutlines[i];
            winPointOutline.SetActive(true);

			if(gameObject.activeInHierarchy){
				StartCoroutine(Utility.ProgressOverTime(delegate(float progress) {
					winPoint.GetComponent<ParentTransparencyAdopter>().multiplicator = progress;
					winPointOutline.GetComponent<ParentTransparencyAdopter>().multiplicator = progress;
				}, winPointsFadeDuration));
			} else {
				winPoint.GetComponent<ParentTransparencyAdopter>().multiplicator = 1f;
				winPointOutline.GetComponent<ParentTransparencyAdopter>().multiplicator = 1f;
			}
        }

		if(levelPreview && levelPreviewPta){
			SetLevelPreviewActive(true);

            if(gameObject.activeInHierarchy){
                StartCoroutine(Utility.ProgressOverTime(delegate(float progress){
					levelPreviewPta.multiplicator = progress;
				}, winPointsFadeDuration));
			} else {
				levelPreviewPta.multiplicator = 1f;
			}
		}

		foreach(GameObject dot in requiredPurseDots){
			if(!dot) continue;

			GameObject currentDot = dot;

			currentDot.SetActive(true);

			if(gameObject.activeInHierarchy){
				StartCoroutine(Utility.ProgressOverTime(delegate(float progress){
					currentDot.GetComponent<SpriteRenderer>().SetTransparency(progress);
				}, iconsFadeTime));
			} else {
				currentDot.GetComponent<SpriteRenderer>().SetTransparency(1f);
			}
		}
    }

	bool fadedIn = false;
	private Vector2 offset;
	/// <summary>
	/// Makes the icon fully opaque and stops the time-based fade in Update. Locked icons are
	/// skipped unless ignoreLockCheck is true, which is what FinishedLevelIcon passes in game.
	/// </summary>
	public void SetAsFadedIn (bool ignoreLockCheck = false)
	{
		if(!ignoreLockCheck) if(iconState == IconState.Locked) return;
		fadedIn = true;
		renderer2D.SetTransparency(1f);
	}

	/// <summary>
	/// With filled icons the preview can only be hidden, never shown.
	/// </summary>
	void SetLevelPreviewActive(bool value)
	{
		if(!UseFilledLevelIcons || !value) levelPreview.SetActive(value);
	}

    void FlashRed ()
    {
		StartCoroutine(DoFlashRed());
    }

	/// <summary>
	/// Zooms to the second configured zoom level, centred on this icon's menu position. DoBuyLevel
	/// calls it before buying, except in tutorial levels.
	/// </summary>
	void CenterCamera () {
		LevelSelectionCreator.Instance.ZoomCamera(LevelSelectionCreator.Instance.zoomLevels[1], true, Extensions2D.GetMenuPosition(transform));
	}

    /// <summary>
    /// Colours each required purse dot by how many dots the purse holds. With 5 required and 3 in
    /// the purse, dots 0 to 2 get the filled material and dots 3 and 4 the empty one. The LevelBuy
    /// setter unsubscribes this method once the level is bought.
    /// </summary>
    void WinPointsUpdatedCallback()
    {
        // Reset color (needed e.g. for rewind)
        if (!purseDotContainer) return; 

        int i = 0;
        foreach (GameObject dot in requiredPurseDots)
        {
            bool filled = (i < PurseDotCreator.instance.PurseDots.Count);

			// On the first call for this purseSettings, the first dot's glow colour is stored as
			// the empty colour and the two static materials are built from that dot's material.
			// Because the materials are static, all icons use the pair built last.
			if(!purseSettings.emptyDotColorSet){
				purseSettings.emptyDotColorSet = true;
				purseSettings.requirementDotColorEmpty = dot.GetComponent<SpriteRenderer>().material.GetColor("_GlowColor");
				requirementDotEmptyMat = new Material(dot.GetComponent<SpriteRenderer>().material);
				requirementDotEmptyMat.SetColor("_GlowColor", purseSettings.requirementDotColorEmpty);

				requirementDotFilledMat = new Material(dot.GetComponent<SpriteRenderer>().material);
				requirementDotFilledMat.SetColor("_GlowColor", purseSettings.requirementDotColorFilled);
			}

			if(dot) dot.GetComponent<SpriteRenderer>().material = filled ? requirementDotFilledMat : requirementDotEmptyMat;

            ++i;
        }
    }

	public GameObject mapGoldDotPrefab;

	/// <summary>
	/// Spawns a gold dot from mapGoldDotPrefab under the menu, at this icon's world position.
	/// </summary>
	public void ExpelGoldDot () {
		GameObject goldDot = Instantiate(mapGoldDotPrefab) as GameObject;
		goldDot.transform.SetParentAndLocalPosition(LevelSelectionCreator.Instance.menu.transform);
		goldDot.transform.position = transform.position;
	}

	/// <summary>
	/// Adds one dot to the purse, spawned at win point i when that index exists and otherwise at
	/// the icon itself. The ping, expel effect and sound need an active object, and the sound is
	/// skipped before the first Update. Each call raises WinPointsUpdated so the price dots are
	/// repainted.
	/// </summary>
	public void ExpelCopyOfWinPoint(int i) {
		GameObject p = gameObject;

		if (winPoints != null && i < winPoints.Count) {
			p = winPoints [i];
			if (gameObject.activeInHierarchy) {
				StartCoroutine(p.transform.DoScalePing (winPointScalePingTime, Globals.instance.genericPingCurve, false));

				if(PurseDotCreator.usePurseDots){
					var fx = Utility.TempInstantiate (p.transform, purseSettings.dotExpelEffect);
					fx.transform.LookAt2D (transform.position);
					fx.transform.Rotate (new Vector3 (0, 0, 180));
				}

				if(!isStarting) AudioManager.instance.PlaySound(SoundEvents.dotsExpel);
			}
		}

		Vector3 vel = Vector3.zero;
		PurseDotCreator.instance.CreateNewPoint (p.transform.position, vel);

		Utility.Trigger(WinPointsUpdated);
	}

    public GameObject finalLevelEffectPrefab;

    private GameObject finalLevelEffect;
    /// <summary>
    /// Subscribed in Awake only for the final level. It removes the effect created when that level
    /// is finished.
    /// </summary>
    public void CreditsEnded()
    {
        Destroy(finalLevelEffect);
    }

    /// <summary>
    /// GetComponentsInChildren also returns this object's own MapObjects. Entries already listed
    /// are skipped, and the new ones go to the front.
    /// </summary>
    void AddChildrenToReferencedMapIcons()
    {
        referencedMapObjects.InsertRange(0, gameObject.GetComponentsInChildren<MapObject>().Where(t => !referencedMapObjects.Contains(t)));
    }



    /// <summary>
    /// Shows or hides an icon through the multiplier of its ParentTransparencyAdopter. Fading in
    /// activates the icon, makes all child sprites transparent and ramps the multiplier from 0 to 1
    /// over iconsFadeTime, or sets it to 1 when immediately is true. Fading out ramps from 1 to 0
    /// unless immediately is set or the icon is inactive, then destroys the icon if
    /// destroyOnFadeOut is true. A hidden icon stays active.
    /// </summary>
    private void FadeIcon(GameObject icon, bool value, bool immediately, bool destroyOnFadeOut = false) {
        if(!icon){
            Debug.Log("Variable unassigned. Fix!", this);
		}

        if (value) {
            icon.SetActive(true);

            if( !immediately )
			{
                icon.GetComponentsInChildren<SpriteRenderer>().ToList().ForEach(o => o.SetTransparency(0f));
                StartCoroutine(Utility.ProgressOverTime(delegate(float progress) {
                    if(icon) icon.GetComponent<ParentTransparencyAdopter>().multiplicator = progress;
                }, iconsFadeTime));
            } 
            else icon.GetComponent<ParentTransparencyAdopter>().multiplicator = 1f;
        } 
        else if( !value )
		{
            if( !immediately && icon.activeInHierarchy ) {
                StartCoroutine(Utility.ProgressOverTime(delegate(float progress) {
                    icon.GetComponent<ParentTransparencyAdopter>().multiplicator = 1f - progress;
                }, iconsFadeTime, 0f, delegate() {
                    if(destroyOnFadeOut) Destroy(icon);
                }));
            }
			else {
                icon.GetComponent<ParentTransparencyAdopter>().multiplicator = 0;
                if(destroyOnFadeOut) Destroy(icon);
            }
        }
    }

    /// <summary>
    /// Destroys the click and purchase effects of this icon whenever it is disabled.
    /// </summary>
    void OnDisable(){
        Destroy(clickEffect);
        Destroy(levelBuyEffectInstance);
    }

    private GameObject purseDotContainer;

	/// <summary>
	/// Builds the placeholder dots that show the price, once, and only for a non-zero requirement.
	/// The Pyramid layout places them around the end point from cl.CalculatePosition and turns the
	/// container to face the icon. The Circular layout places them on an arc around the icon.
	/// </summary>
	void ShowRequiredWinPoints(){
        if (!purseDotContainer && requiredWinPoints > 0) {
			purseDotContainer = new GameObject("Purse container");
			purseDotContainer.transform.SetParentAndLocalPosition(transform);
			purseDotContainer.transform.rotation = Quaternion.identity;

			if(lockedIconDisplayType == LockedIconDisplay.Pyramid){
                Vector3 start, end;
				cl.CalculatePosition(out start, out end);
                purseDotContainer.transform.position = end;

				purseDotContainer.transform.LookAt2D(transform.position);
			    purseDotContainer.transform.Rotate(new Vector3(0, 0, 90));
			    purseDotContainer.transform.Translate(new Vector2(-purseSettings.offset, 0), Space.Self);
					
					
				// Create pyramid shape
				int numberOfLowDots = Mathf.CeilToInt(requiredWinPoints / 2f);
				// The lower row gets the rounded-up half. With 5 required dots, 3 go here with
				// their y mirrored, and the other 2 go to the second row.
				for(int i = 0; i < numberOfLowDots; i++){
					GameObject dot = Instantiate(purseSettings.pursePlaceholderPrefab) as GameObject;

					// Create left stack of all required dots // values are defined via the inspector
					dot.transform.parent = purseDotContainer.transform;
					dot.transform.localPosition = Utility.AlignedPyramid(i+1, numberOfLowDots, purseSettings.alignedOffset);

					dot.transform.localPosition = new Vector2(-dot.transform.localPosition.x * purseSettings.lineSpacing, -dot.transform.localPosition.y * purseSettings.lineHeight);
					requiredPurseDots.Add(dot);
				}

				// Indices from numberOfLowDots upward fill the second row and are numbered from 1
				// again. With 5 required, i = 3 and 4 become positions 1 and 2 of 2.
				for(int i = numberOfLowDots; i < requiredWinPoints; i++){
					// Create left stack of all required dots // values are defined via the inspector
					int numberOfHighDots = i - numberOfLowDots;

					GameObject dot = Instantiate(purseSettings.pursePlaceholderPrefab) as GameObject;
					dot.transform.parent = purseDotContainer.transform;
					dot.transform.localPosition = Utility.AlignedPyramid(numberOfHighDots+1, requiredWinPoints - numberOfLowDots, purseSettings.alignedOffset);

					dot.transform.localPosition = new Vector2(-dot.transform.localPosition.x * purseSettings.lineSpacing, dot.transform.localPosition.y * purseSettings.lineHeight);
					requiredPurseDots.Add(dot);
				}
			}
			else if(lockedIconDisplayType == LockedIconDisplay.Circular)
			{
                // Dot i is turned by -20 * i degrees and moved 33 units along its own negative x.
                // Five dots therefore span 0 to -80 degrees at the same radius.
                for (int i = 0; i < requiredWinPoints; ++i)
                {
                    GameObject dot = Instantiate(purseSettings.pursePlaceholderPrefab) as GameObject;
                    dot.transform.SetParentAndLocalPosition(purseDotContainer.transform);
                    dot.transform.Rotate(new Vector3(0, 0, -i * circularRotation));
                    dot.transform.Translate(new Vector2(-circularOffset, 0), Space.Self);

                    requiredPurseDots.Add(dot);
                }
            }
        }
	}


	/// <summary>
	/// Placeholder dots in creation order. DoBuyLevel flies purse dot i to entry i, so this list
	/// needs at least requiredWinPoints entries.
	/// </summary>
	private List<GameObject> requiredPurseDots = new List<GameObject>();

	private static Material requirementDotEmptyMat, requirementDotFilledMat;

	/// <summary>
	/// Destroys the preview sprite and texture and points the preview material at a black texture,
	/// so nothing draws a destroyed texture. It runs before every reload and when the icon leaves
	/// camera range.
	/// </summary>
	private void UnloadLevelPreview () {
		if(levelPreviewRes.sprite){
			Destroy(levelPreviewRes.sprite);
			levelPreviewRes.sprite = null;
		}

		if(levelPreviewRes.spriteTex){
			Destroy(levelPreviewRes.spriteTex);
			levelPreviewRes.spriteTex = null;
		}

		if(levelPreviewRendererMat){
			levelPreviewRendererMat.mainTexture = Utility.GetBlackTexture();
		}
	}

	/// <summary>
	/// Builds the preview object on first use, then loads the picture. It comes from the screenshot
	/// camera when that camera's current key is this level, and is also saved as PNG; otherwise it
	/// is read from the saved PNG. With neither source the method returns after unloading, so the
	/// preview stays black. The sprite uses half the texture height as pixels per unit, so it is 2
	/// units tall before the 1.5 scale.
	/// </summary>
	public void CreateLevelPreview () {
		if(!showLevelPreview) return;

		if(!levelPreview){
			if(levelPreviewSettings.displayType == LevelPreviewSettings.DisplayType.Sprite){
				levelPreview = new GameObject("levelPreview");
				levelPreview.transform.SetParentAndLocalPosition(FinishedLevelIcon.transform);
				levelPreview.transform.localScale = new Vector3(levelPreviewHeight, levelPreviewHeight);
			} else {
				levelPreview = Instantiate(levelPreviewSettings.quadPrefab) as GameObject;
				levelPreview.name = "levelPreview";
				levelPreview.transform.SetParentAndLocalPosition(FinishedLevelIcon.transform);
				// The quad preview is 4.5 by 3, three times the scale of the sprite preview.
				levelPreview.transform.localScale = new Vector3(3f * levelPreviewHeight, 3f);
			}
		}

		levelPreview.transform.rotation = Quaternion.identity;

		UnloadLevelPreview();

		Rect textureRect;

		if(ScreenshotCamera.instance && ScreenshotCamera.instance.currentKey == levelInstanceId){
			RenderTexture screenShot = ScreenshotCamera.instance.screenShot;
			// Copies the render texture into a readable texture. RenderTexture.active has to point
			// at the screenshot while ReadPixels runs, and it is cleared afterward.
			levelPreviewRes.spriteTex = new Texture2D(screenShot.width, screenShot.height, TextureFormat.RGB24, false);
			textureRect = new Rect(0, 0, levelPreviewRes.spriteTex.width, levelPreviewRes.spriteTex.height);

			RenderTexture.active = screenShot;
			levelPreviewRes.spriteTex.ReadPixels(textureRect, 0, 0);
			levelPreviewRes.spriteTex.Apply();
			RenderTexture.active = null;

			SaveTextureToFile(levelPreviewRes.spriteTex);
		} else if(File.Exists(LevelPreviewDataPath)){
			// LoadImage replaces the 2 by 2 size with the PNG's own size.
			levelPreviewRes.spriteTex = new Texture2D(2, 2, TextureFormat.RGB24, false);
			levelPreviewRes.spriteTex.LoadImage(File.ReadAllBytes(LevelPreviewDataPath));
			textureRect = new Rect(0, 0, levelPreviewRes.spriteTex.width, levelPreviewRes.spriteTex.height);
		} else {
			return;
		}

		if(levelPreviewSettings.displayType == LevelPreviewSettings.DisplayType.Sprite){
			levelPreviewRes.sprite = Sprite.Create(levelPreviewRes.spriteTex, textureRect, new Vector2(.5f, .5f), levelPreviewRes.spriteTex.height / 2);
			levelPreviewRes.sprite.name = "level_preview_" + MainScript.instance.CurrentLevelId;

			SpriteRenderer previewRenderer = levelPreview.GetComponent<SpriteRenderer>();

			if(!previewRenderer){
				previewRenderer = levelPreview.AddComponent<SpriteRenderer>();
				// The material and its _Ratio are set only when the renderer is first added, so
				// later loads keep the first width-to-height ratio.
				previewRenderer.material = new Material(levelPreviewMat);
				previewRenderer.material.SetFloat("_Ratio", (float)levelPreviewRes.spriteTex.width / (float)levelPreviewRes.spriteTex.height);
			}

			previewRenderer.sprite = levelPreviewRes.sprite;
			previewRenderer.sortingOrder = 2;

			if(!levelPreviewPta){
				levelPreviewPta = levelPreview.AddComponent<ParentTransparencyAdopter>();
			}

			levelPreviewRendererMat = previewRenderer.material;

			// The mask is created once, and only when a mask prefab is set and masking is enabled.
			if(!mask && levelPreviewMask && useLevelPreviewMask){
				mask = Instantiate(levelPreviewMask) as GameObject;
				mask.transform.SetParentAndLocalPosition(levelPreview.transform);
				mask.transform.localScale = Vector3.one;
				mask.GetComponent<SpriteRenderer>().sortingOrder = 3;
			}

			if(levelPreviewPta.isActiveAndEnabled){
				StartCoroutine(levelPreviewPta.DoFadeIn(levelPreviewFadeInDuration));
			}
		} else {
			levelPreview.GetComponent<Renderer>().material.mainTexture = levelPreviewRes.spriteTex;
			levelPreviewRendererMat = levelPreview.GetComponent<Renderer>().material;

			if(!levelPreviewPta){
				levelPreviewPta = levelPreview.AddComponent<MeshRendererParentTransparencyAdopter>();
			}

			if(levelPreviewPta.isActiveAndEnabled){
				StartCoroutine(levelPreviewPta.DoFadeIn(levelPreviewFadeInDuration));
			}
		}

		UpdateLevelPreviewPosition();
	}

	private void SaveTextureToFile (Texture2D texture) {
		Utility.SaveTextureToFile(texture, LevelPreviewDataPath);
	}

	/// <summary>
	/// One PNG per level id under persistentDataPath; id 42 gives level_preview_42.png.
	/// </summary>
	private string LevelPreviewDataPath {
		get {
			return Application.persistentDataPath + "/level_preview_" + levelInstanceId + ".png";
		}
	}

	/// <summary>
	/// In a demo build, only icons in worlds up to 3 that are not excluded count; outside a demo
	/// every icon counts. SetIconState ignores icons that do not count.
	/// </summary>
	private bool IncludedInBuild {
		get {
			if(!IsDemoBuild) return true;

			return (int)world <= 3 && !excludeFromDemoVersion;
		}
	}

	/// <summary>
	/// Per-icon settings for the price dot layout, the dot colours, the buy animation and its
	/// effects.
	/// </summary>
	[Serializable]
	public class PurseSettings {
		public GameObject pursePlaceholderPrefab;
		public Color requirementDotColorFilled;
		/// <summary>
		/// Filled in at run time by WinPointsUpdatedCallback from the placeholder's material.
		/// </summary>
		[HideInInspector]
		public Color requirementDotColorEmpty;
		[HideInInspector]
		public bool emptyDotColorSet = false;
		public AnimationCurve flashCurve;
		public AnimationCurve levelIconFlashCurve;

		public Color flashColor = Color.red;
		public Color levelIconFlashColor = new Color(1, .5f, .5f);

		public float flashDuration = 1f;
		public float scaleDuration = 1f;

        public float lineSpacing = 5f;
        public float lineHeight = 5f;
        public float offset = 20f;
		public float alignedOffset = .3f; 

		public GameObject levelBuyEffect;
		public GameObject dotExpelEffect;

		public GameObject lockPrefab;

		public AnimationCurve scaleCurve;

		public AnimationCurve musicFadeOutAndInCurve;

		public Sprite actualLockSymbol;
	}

    /// <summary>
    /// Only SetIconState changes it.
    /// </summary>
    public IconState iconState { get; private set; }

	/// <summary>
	/// Moves the icon to a new state and applies its visuals. The steps before the state guard also
	/// run when the state does not change: unlockOffsetControls is reset, win points are refreshed
	/// when Finished is asked for, and a free level is marked Bought.
	/// </summary>
	public void SetIconState(IconState newIconState, bool immediately = false) {
		unlockOffsetControls = false;

		if(!IncludedInBuild) return;

		if(debug) Debug.Log("New Icon State: " + newIconState, this);

		if(newIconState == IconState.Finished) UpdateWinPoints();

		if(newIconState != IconState.Locked && !checkedIfLevelBought && requiredWinPoints == 0){
			checkedIfLevelBought = true;
			LevelBuy = LevelBuyState.Bought;
		}

		// Only advance the state, except for initialising a locked icon
		if((int)newIconState <= (int)iconState){
			// Returns unless both states are Locked. Start relies on that pass to disable a locked
			// icon's collider.
			if(iconState != newIconState || newIconState != IconState.Locked) return;
		}

		iconState = newIconState;

		Utility.Trigger(OnIconStateUpdated);

		// Raised for both Unlocked and Finished, so a level that goes through both raises it
		// twice.
		if(iconState != IconState.Locked) Utility.Trigger(OnLevelUnlocked, levelInstanceId);

		// A locked icon cannot be touched, and timeAlive restarts for the fade-in in Update.
		if(iconState == IconState.Locked){
			GetComponent<Collider2D>().enabled = false;
			timeAlive = 0f;
		} else {
			GetComponent<Collider2D>().enabled = true;
			// Records the highest world that has any reachable level.
			Globals.instance.maxUnlockedWorld = Mathf.Max(Globals.instance.maxUnlockedWorld, (int)world);

			if(iconState == IconState.Unlocked){
				ShowRequiredWinPoints();
				WinPointsUpdatedCallback();

				FadeIcon(FinishedLevelIcon, false, immediately);
				FadeIcon(UnfinishedLevelIcon, true, immediately);

				UnlockReferencedMapObjects(true, false, immediately);

				// Skipped only when this runs during Awake.
				if(!awaking){
					Utility.TempInstantiate(UnfinishedLevelIcon.transform, iconUnlockedEffect);

					// autoSelect opens the level after 2 seconds through TouchOnMenuItem, which
					// still checks its own conditions.
					if(autoSelect && gameObject.activeInHierarchy){
						StartCoroutine(Utility.DoInSeconds(autoSelectDelay, TouchOnMenuItem));
					}
				}

				latestUnfinishedLevelIcon = this;
				LevelSelectionCreator.Instance.unfinishedLevelIcons.Add(this);

				if(UnfinishedLevelIcon && activateRequirementPoints){
					// With requirement points active, the glow shows whether the level is already
					// paid for.
					UnfinishedLevelIcon.GetComponent<SpriteRenderer>().material.SetColor("_GlowColor", LevelBuy == LevelBuyState.Bought ? initialGlowColor : tooFewPointsColor);
				}
			} else if(iconState == IconState.Finished){
				DestroyObjects();

				if(latestUnfinishedLevelIcon == this) latestUnfinishedLevelIcon = null;

				// A level that reaches Finished without having been bought, such as one restored
				// from a save with a price, is paid for here by taking requiredWinPoints dots from
				// the purse.
				if(LevelBuy == LevelBuyState.None){
					LevelBuy = LevelBuyState.Bought;
					PurseDotCreator.instance.RemoveDots(requiredWinPoints);
				}

				// The finished icon appears at once while the unfinished one fades out and is
				// destroyed. The backing field is checked so that a missing unfinished icon is not
				// created just to be removed.
				FadeIcon(FinishedLevelIcon, true, true);

				if(_unfinishedLevelIcon) FadeIcon(UnfinishedLevelIcon, false, immediately, true);

				UnlockReferencedMapObjects(true, false, true);

				if(debug) Debug.Log("Trigger On Level Finished" + OnLevelFinished, this);

				Utility.Trigger(OnLevelFinished);

				// Unlocking of the next levels is animated only for a finish that is not immediate
				// on an active object. Otherwise the lines and unlocks are made at once and this
				// icon leaves the transition list.
				if(!immediately && gameObject.activeInHierarchy){
					StartCoroutine(DoConnectToUnlockedLevels());
				} else {
					ConnectToUnlockedLevelsImmediately();
					RemoveTransitionIcon(this);
				}

				// The final-level effect and the final-win callback fire only for a finish that is
				// not applied immediately.
				if(isFinalLevel && !immediately){
					finalLevelEffect = Instantiate(finalLevelEffectPrefab) as GameObject;
					finalLevelEffect.transform.SetParentAndLocalPosition(transform);
					CallbackHandler.instance.TriggerFinalLevelWon();
				}

				LevelBuy = LevelBuyState.Bought;
				LevelSelectionCreator.Instance.unfinishedLevelIcons.Remove(this);

				// Achievements are reported only for a finish that was not applied immediately.
				if(!immediately){
					GameCenter.SetAchieved(achievementOnFinishAndroid);
				} else {
					Debug.Log("Skip report the achievement " + achievementOnFinish + "as it's unlocked immediately");
				}

				// Loads or captures the preview picture now that the level is finished.
				CreateLevelPreview();

				if(!isTutorialLevel){
					LevelSelectionCreator.Instance.InTutorialLevels = false;
				}

				// Counted on every change to Finished, including those restored at load.
				MainScript.instance.levelsWon++;
			}
		}
	}

    public enum LevelBuyState {
		None,
		Buying,
		Bought
	}

    [HideInInspector]
    public ConnectionLine cl;

	public GameObject[] destroyOnFinish;

	/// <summary>
	/// Destroys every object listed in destroyOnFinish; SetIconState calls it when the level
	/// becomes Finished.
	/// </summary>
	private void DestroyObjects () {
		foreach(GameObject g in destroyOnFinish) Destroy(g);
	}

	/// <summary>
	/// Both helpers run UpdateTransition again, so the transition flag in MainScript follows the
	/// list at once.
	/// </summary>
	private static void AddTransitionIcon (LevelIcon li) {
		iconsInTransition.Add(li);
		UpdateTransition();
	}

	private static void RemoveTransitionIcon (LevelIcon li) {
		iconsInTransition.Remove(li);
		UpdateTransition();
	}

	/// <summary>
	/// With no icon in transition, the flag is cleared, and outside a level the lens flare drops to
	/// half intensity. Otherwise the lens flare multiplier is set to 1 and the flag is set.
	/// </summary>
	public static void UpdateTransition () {
		if(iconsInTransition == null || iconsInTransition.Count == 0){
			if(!MainScript.instance.InGame){
				MainScript.instance.SetLensFlareHalfIntensity();
			}
			MainScript.instance.InTransition = false;
		} else {
			MainScript.instance.renderSettings.LensFlareScript.GeneralIntensityMultiplicator = 1;
			MainScript.instance.InTransition = true;
		}
	}


	/// <summary>
	/// Regular targets are always unlocked, and gold targets only when gold dots were achieved,
	/// matching which lines are drawn.
	/// </summary>
	void UnlockAllLevels(bool immediately) {
		foreach(LevelIcon next in unlockLevels) {
			UnlockLevel(next, immediately);
		}

		if(AchievedGoldDots > 0) {
			foreach(LevelIcon next in goldUnlockLevels) {
				UnlockLevel(next, immediately);
			}
		}
	}

	void UnlockLevel(LevelIcon next, bool immediately) {
		next.SetIconState(IconState.Unlocked, immediately);
	}

	/// <summary>
	/// Hiding, immediate requests and inactive objects reveal or hide all referenced map objects in
	/// one loop. Only an animated reveal on an active object goes through the staggered coroutine.
	/// </summary>
	void UnlockReferencedMapObjects(bool value, bool callFromStart = false, bool immediately = false) {
		if(immediately || !value || !gameObject.activeInHierarchy){
			if (debug) {
				Utility.Log(name + " unlocks referenced map objects immediately: " + value);
			}

			foreach (MapObject mo in referencedMapObjects) {
				if (!mo) continue;

				mo.Reveal(value, callFromStart, this, immediately);

				if (debug) {
					Utility.Log(name + " unlocks " + mo.name + ", " + value);
				}
			}
		} else {
			if (debug) {
				Utility.Log(name + " unlocks referenced " + referencedMapObjects.Count + " map objects with coroutine: " + value);
			}
			StartCoroutine(DoUnlockReferencedMapObjects());
		}

	}

	public float mapObjectsUnlockTime = .2f;

	/// <summary>
	/// Set by TouchOnMenuItem so that a running DoUnlockReferencedMapObjects stops waiting and
	/// reveals the rest at once.
	/// </summary>
	bool finishUnlockingMapObjectsImmediately = false;

	/// <summary>
	/// Reveals map objects one at a time. An object that overrides its interval waits
	/// appearanceInterval, or not at all when that is zero, and the others wait
	/// mapObjectsUnlockTime. With ten objects at the default 0.2 seconds, the last one appears
	/// after 1.8 seconds.
	/// </summary>
	IEnumerator DoUnlockReferencedMapObjects()
	{
		finishUnlockingMapObjectsImmediately = false;
		foreach (MapObject mo in referencedMapObjects) {
			if (!mo) continue;

			if (debug) {
				Utility.Log(name + " unlocks " + mo);
			}

			mo.Reveal(true, false, this, false);

			if (!finishUnlockingMapObjectsImmediately) {
				if (mo.overwriteAppearanceInterval) {
					if (mo.appearanceInterval != 0) {
						yield return new WaitForSeconds(mo.appearanceInterval);
					}
				} else {
					yield return new WaitForSeconds(mapObjectsUnlockTime);
				}
			}
		}
	}

	/// <summary>
	/// Creates a line from a to b, parented to this icon, with fixed appearance settings; gold
	/// selects the gold style.
	/// </summary>
	ConnectionLine CreateNewConnectionLine(GameObject a, GameObject b, bool gold = false) {
		ConnectionLine next = ConnectionLineCreator.instance.CreateLine(a, b, 0, 45, 45, false, gold);
		next.dependOnGameSpeed = DependOnGameSpeed.None;
		next.fadeInDuration = -1;
		next.applyParentTransparency = false;
		next.lengthMultiplicator = 80;
		next.transform.parent = transform;
		next.SetWidth(15);
		return next;
	}

	/// <summary>
	/// Used for a finish applied immediately. It draws complete lines to every unlock target,
	/// stores each line in that target's cl, and unlocks the targets immediately. Null targets and,
	/// in a demo, excluded targets are removed first.
	/// </summary>
	void ConnectToUnlockedLevelsImmediately() {
		unlockLevels.RemoveAll(o => o == null);
		CheckAndroidDemoBuild();

		if (connectedToUnlockedLevels) {
			UpdateTransition();

			if (debug) {
				Utility.Log("Levels have already been connected. Do nothing.");
			}
		} 
		connectedToUnlockedLevels = true;

		foreach(LevelIcon next in unlockLevels) {
			ConnectionLine cl = CreateNewConnectionLine(this.gameObject, next.gameObject);

			cl.ApplySharedMaterial();
			next.cl = cl;
		}

		if(AchievedGoldDots > 0) {
			foreach(LevelIcon next in goldUnlockLevels) {
				ConnectionLine cl = CreateNewConnectionLine(this.gameObject, next.gameObject, true);

				cl.ApplySharedMaterial();
				next.cl = cl;
			}
		}

		UnlockAllLevels(true);
	}


	public float waitTimeBeforeUnlockingNextLevel = 0;

    /// <summary>
    /// Weight of this icon's own position when ConnectToUnlockedLevels averages the camera target.
    /// </summary>
    private const float weighFinishedLevel = 0.2f;

	private const float finalLevelWaitTime = 10f;
	
    /// <summary>
    /// Waits before drawing lines: 10 seconds for the final level, then the optional per-icon
    /// delay, then the win point expulsion unless the screen is touched that frame, then any async
    /// level loading. The connected flag is set before the later waits so that a second run stops.
    /// The icon stays in the transition list for the whole wait.
    /// </summary>
    IEnumerator DoConnectToUnlockedLevels() {
		if(isFinalLevel) {
			yield return new WaitForSeconds(finalLevelWaitTime);
		}

		if (connectedToUnlockedLevels) {
            UpdateTransition();

			if (debug) {
				Utility.Log("Levels have already been connected. Do nothing.");
			}

			yield break;
		} 
		connectedToUnlockedLevels = true;

		AddTransitionIcon(this);

        float waitTime = 0f;

		if(waitTimeBeforeUnlockingNextLevel > 0){
			yield return new WaitForSeconds(waitTimeBeforeUnlockingNextLevel);
		}

		while(isExpellingWinPoints && !MapSelection.instance.TouchThisFrame){
			waitTime += Time.deltaTime;
			yield return null;
		}

		while(AdditiveLevelLoader.instance.yieldsAsyncLoading) yield return null;
		
		ConnectToUnlockedLevels();
	}

	/// <summary>
	/// Draws a line to each unlock target and moves the camera to a weighted mean of the targets
	/// and this icon. It zooms out when the box around the targets and their map objects does not
	/// fit. DoConnectToNextLevel animates the lines; with no targets the transition ends here.
	/// </summary>
	void ConnectToUnlockedLevels () {
		List<ConnectionLine> addedLines = new List<ConnectionLine>();

		Vector3 avgPosition = Extensions2D.GetMenuPosition(transform), targetCameraPosition = Vector3.zero;
		Vector2 upperLeft, lowerRight;
		// Despite the names, upperLeft keeps the largest x and y and lowerRight the smallest, so
		// their difference is the size of the box.
		upperLeft = lowerRight = avgPosition;

		var unlockedLevelsFromGoldAndRegular = new List<LevelIcon>();
		unlockedLevelsFromGoldAndRegular.AddRange(unlockLevels);
		if(AchievedGoldDots > 0) {
			unlockedLevelsFromGoldAndRegular.AddRange(goldUnlockLevels);
		}

		foreach(LevelIcon next in unlockedLevelsFromGoldAndRegular) {
			// Connect levels with a line
			ConnectionLine cl = CreateNewConnectionLine(this.gameObject, next.gameObject, next.goldLevel);
			addedLines.Add(cl);

			// Test for avg position
			Vector3 menuPosition = Extensions2D.GetMenuPosition(next.transform);
			targetCameraPosition += menuPosition;

			// Extend the inner area to position the camera in the center
			upperLeft  = new Vector2(Mathf.Max(upperLeft.x, menuPosition.x),
				Mathf.Max(upperLeft.y, menuPosition.y));
			lowerRight = new Vector2(Mathf.Min(lowerRight.x, menuPosition.x),
				Mathf.Min(lowerRight.y, menuPosition.y));

			// Each target keeps its incoming line in cl, which ShowRequiredWinPoints reads for the
			// pyramid layout.
			cl.b.GetComponent<LevelIcon>().cl = cl;
			foreach(MapObject _mo in next.referencedMapObjects) {
				if(!_mo) continue;

				Vector3 menupos = Extensions2D.GetMenuPosition(_mo.transform);

				// Extend the inner area to position the camera in the center
				upperLeft  = new Vector2(Mathf.Max(upperLeft.x, menupos.x),
					Mathf.Max(upperLeft.y, menupos.y));
				lowerRight = new Vector2(Mathf.Min(lowerRight.x, menupos.x),
					Mathf.Min(lowerRight.y, menupos.y));
			}
		}

		// Move camera
		targetCameraPosition = (targetCameraPosition + avgPosition * weighFinishedLevel) / (unlockedLevelsFromGoldAndRegular.Count + weighFinishedLevel);
		// The mean above counts this icon as 0.2 of a target. With this icon at x 0 and targets at
		// 100 and 300, x = 400 / 2.2, about 182; with no targets it is this icon's own position. A
		// set overrideTargetCameraPosition replaces that point.
		if(overrideTargetCameraPosition) {
			targetCameraPosition = Extensions2D.GetMenuPosition(overrideTargetCameraPosition.transform);
		}
		LevelSelectionCreator.Instance.MoveCamera(targetCameraPosition, connectToNextLevelDuration);
		
		float mainCamUnitWidth = MainScript.instance.CurrentOrthographicWidth;
		float mainCamUnitHeight = MainScript.instance.CurrentOrthographicHeight;
		Vector2 lengths = upperLeft - lowerRight;
		bool zoomNeccessary = false;

		// The current camera values are doubled and compared with the box. A box that is too wide
		// sets the half height from its width and the aspect ratio: 1000 units at aspect 1.6 gives
		// 312.5. A box that is too tall can only raise that value.
		if(mainCamUnitWidth * 2 < lengths.x){
			mainCamUnitHeight = .5f * lengths.x / MainScript.instance.AspectRatio;
			zoomNeccessary = true;
		}

		if(mainCamUnitHeight * 2 < lengths.y) {
			mainCamUnitHeight = Mathf.Max(mainCamUnitHeight, .5f * lengths.y);
			zoomNeccessary = true;
		}

		if(zoomNeccessary){
			LevelSelectionCreator.Instance.ZoomCameraInUnits(mainCamUnitHeight, false, new Vector3());
		}

		if(addedLines.Any()) {

			// The longest line sets the length of the animation and marks the end of the
			// transition.
			ConnectionLine longestLine = addedLines.OrderByDescending(i => i.Length).FirstOrDefault();
			StartCoroutine(DoConnectToNextLevel(addedLines, longestLine));
		} else {
			RemoveTransitionIcon(this);
		}
	}

	private const float minZoomOutSetExtraZoomLevel = 1.1f;

	private float currentTransitionSpeedUp = 1.0f;

	/// <summary>
	/// Grows all lines at the same speed, so a line half as long as the longest one completes
	/// halfway through. The duration is 1.2 seconds per 100 units of the longest line, so 500 units
	/// take 6 seconds. Each target is unlocked when its line completes, and the transition ends
	/// with the longest line.
	/// </summary>
	IEnumerator DoConnectToNextLevel(List<ConnectionLine> lines, ConnectionLine longestLine)
	{
		List<ConnectionLine> finishedPaths = new List<ConnectionLine>();

		float duration = connectToNextLevelDuration * longestLine.Length / 100;
		float timeElapsed = 0;
		float progress = 0;

		while(timeElapsed <= duration) {

			// Holding the primary button raises the multiplier to 1 + transitionSpeedUp; nothing
			// in this loop lowers it again.
			if(InputWrapper.GetMouseButton(0)) currentTransitionSpeedUp = 1.0f + transitionSpeedUp;

			timeElapsed += Time.deltaTime * currentTransitionSpeedUp;
			progress = timeElapsed / duration;

			// Capped at 1, so every line, whose length is at most that of the longest, reaches
			// full progress on the last frame.
			progress = Mathf.Min(1f, progress);

			foreach(ConnectionLine cl in lines){
				// Find out how far away this connection line is from the longest one
				// to fade all pathes out at the same time
				float percentageOfLongestPath = cl.Length / longestLine.Length;

				// Cross with main progress
				float specificProcess = progress / percentageOfLongestPath;

				if(specificProcess >= 1){
					// Check if path is finished already
					if(finishedPaths.Contains(cl)){
						// Nothing to do, finished already
						continue;
					} else {
						specificProcess = 1;
						percentageOfLongestPath = 1;
						finishedPaths.Add(cl);
						UnlockLevel(cl.b.GetComponent<LevelIcon>(), false);

						if(cl == longestLine){
							RemoveTransitionIcon(this);
						}
					}
				}

				cl.SetPathProgress(specificProcess);
			}

			yield return null;
		}

		// After the loop every line is set back to its shared material.
		lines.ForEach(cl => {
			cl.ApplySharedMaterial(false);
		});
	}

	GameObject _finishedLevelIcon;
	/// <summary>
	/// Gets the finished level icon.
	/// </summary>
	GameObject FinishedLevelIcon {
		// Instantiates the gold or regular finished icon on first read and parents it at this
		// icon's origin, so any read can create it. In game it also marks this icon as faded in.
		get {
			if(!_finishedLevelIcon){
				_finishedLevelIcon = Instantiate(goldLevel ? LevelSelectionCreator.Instance.levelSelection.levelIconFinishedGold : LevelSelectionCreator.Instance.levelSelection.levelIconFinished) as GameObject;
				_finishedLevelIcon.transform.parent = transform;
				_finishedLevelIcon.transform.localPosition = Vector3.zero;
				_finishedLevelIcon.transform.localScale = Vector3.one;
				_finishedLevelIcon.transform.rotation = Quaternion.identity;

				if(MainScript.instance.InGame){
					SetAsFadedIn(true);
				}
			}

			return _finishedLevelIcon;
		}
	}

	GameObject _unfinishedLevelIcon;
	GameObject UnfinishedLevelIcon {
		get {
			// Created on first read, like FinishedLevelIcon. It also caches the glow component and
			// adds a lock symbol when a symbol is chosen and the level has an active price.
			if(!_unfinishedLevelIcon) {
				_unfinishedLevelIcon = Instantiate(goldLevel ? LevelSelectionCreator.Instance.levelSelection.levelIconUnfinishedGold : LevelSelectionCreator.Instance.levelSelection.levelIconUnfinished) as GameObject;
				_unfinishedLevelIcon.transform.parent = transform;
				_unfinishedLevelIcon.transform.localPosition = Vector3.zero;
				_unfinishedLevelIcon.transform.localScale = Vector3.one;

				unfinishedLevelIconGlow = _unfinishedLevelIcon.GetComponent<UnfinishedLevelIconGlow>();

				if(lockIconSymbol != LockedIconSymbol.None && requiredWinPoints > 0 && activateRequirementPoints){
					lockSymbol = Instantiate(purseSettings.lockPrefab) as GameObject;
					lockSymbol.transform.SetParentAndLocalPosition(_unfinishedLevelIcon.transform);
					lockSymbol.transform.localScale = Vector3.one;

					if(lockIconSymbol == LockedIconSymbol.LockIcon){
						lockSymbol.GetComponent<SpriteRenderer>().sprite = purseSettings.actualLockSymbol;
					}
				}
			}

			return _unfinishedLevelIcon;
		}
	}

	GameObject lockSymbol;

	private LevelBuyState _levelBuy = LevelBuyState.None;

	public float purchaseColorChangeDuration = 1;
	public float purchaseDuration = 1;

	public LevelBuyState LevelBuy {
		get {
			return _levelBuy;
		}
		// On a change, the unfinished icon's glow turns to the bought colour or the too-few-points
		// colour, animated when the icon is live. On a change to Bought, the price dots are
		// destroyed and a buy effect plays for a priced level after Awake. WinPointsUpdated and
		// OnLevelBought are then raised.
		set {
			// Set color but only if new value
			if(value != _levelBuy){
				Color c = value == LevelBuyState.Bought ? initialGlowColor : tooFewPointsColor;

				if(gameObject.activeInHierarchy && !awaking && _unfinishedLevelIcon){
					StartCoroutine(UnfinishedLevelIcon.GetComponent<SpriteRenderer>().SetColorOverTime("_GlowColor", c, purchaseColorChangeDuration));
				} else if(_unfinishedLevelIcon){
					UnfinishedLevelIcon.GetComponent<SpriteRenderer>().material.SetColor("_GlowColor", c);
				}
			}

			if(value != _levelBuy && value == LevelBuyState.Bought){
				// Destroy dots children
				if(purseDotContainer){
					Destroy(purseDotContainer);
					WinPointsUpdated -= WinPointsUpdatedCallback; // Remove winpoint callback as we want to control the dots now
				}

				if(!awaking && requiredWinPoints > 0){
					levelBuyEffectInstance = Utility.TempInstantiate(transform, purseSettings.levelBuyEffect);
				}

				Utility.Trigger(WinPointsUpdated); // Repaint winpoints
				Utility.Trigger(OnLevelBought);
			}

			_levelBuy = value;

			if(debug){
				Utility.Log("New level buy state: " + value);
			}
		}
	}

	private UnfinishedLevelIconGlow unfinishedLevelIconGlow;

	/// <summary>
	/// Sets the transparency of the complete icon to the given value
	/// </summary>
	/// <param name="factor">transparency value from 0 to 1
	/// 0 = invisible, 1 = visible</param>
	public void SetTransparency (float factor) {
		// Only icons that already exist are changed; renderer2D is the SpriteRenderer cached in
		// Awake.
		if(_finishedLevelIcon) FinishedLevelIcon.GetComponent<SpriteRenderer>().SetTransparency(factor);
		renderer2D.SetTransparency(factor);
		if(_unfinishedLevelIcon) UnfinishedLevelIcon.GetComponent<SpriteRenderer>().SetTransparency(factor);
	}

	private float _vrTouchProgression;

	/// <summary>
	/// Clamped to 0..1, and above 0 the progress ring is shown with that fill. Reaching 1 touches
	/// the icon and stores 0 again.
	/// </summary>
	private float VrTouchProgression {
		get { return _vrTouchProgression; }
		set {
			_vrTouchProgression = value;
			_vrTouchProgression = Mathf.Clamp (_vrTouchProgression, 0, 1);

			vrTouchProgressionIcon.SetActive (_vrTouchProgression > 0);
			if (_vrTouchProgression > 0) {
				vrTouchProgressionIcon.GetComponent<Renderer> ().material.SetFloat ("_PercentageFilled", _vrTouchProgression);
			} 

			if (_vrTouchProgression >= 1) {
				IconTouched ();

				_vrTouchProgression = 0;
			}
		}
	}

	public GameObject touchCollider;

	public GameObject vrTouchProgressionIcon;

	public float vrTouchDuration = 0;

	private bool vrIconTouched = false;

	public GameObject levelClickEffect;
	private GameObject clickEffect;

	public bool endOfDemoVersion;

	public bool excludeFromDemoVersion;

	public GameObject blackFogPrefab;
	private GameObject blackFog;

	/// <summary>
	/// Click handler for MapSelection. A touch during a purchase makes DoBuyLevel skip its waits.
	/// Touches are ignored while the map is fully zoomed out or zooming, and only a touch on
	/// touchCollider counts; isTouched lasts until the next CheckIfTouched.
	/// </summary>
	private void IconTouched (GameObject touchedObject) {
		if(LevelBuy == LevelBuyState.Buying) {
            skipBuyingLevel = true;
        }

		if(LevelSelectionCreator.Instance.FullyZoomedOut || LevelSelectionCreator.Instance.IsZooming != LevelSelectionCreator.Zooming.None) return;

		if(touchedObject == touchCollider)
		{
			isTouched = true;
		    IconTouched();
		}
	}

	public LevelIcon[] requiredFinishedLevels;


	/// <summary>
	/// Ignored for locked icons or while the camera moves. Every level in requiredFinishedLevels
	/// must be Finished, otherwise the icon flashes red. An unpaid level is bought when the purse
	/// holds enough dots and flashes otherwise, and a bought level whose condition holds is opened.
	/// DoBuyLevel sets Buying before its first wait, so a purchase started here does not also open
	/// the level in the same call.
	/// </summary>
	private void IconTouched () {
		if(iconState == IconState.Locked || LevelSelectionCreator.Instance.isMoving) return;

		if(clickEffect)
			Destroy(clickEffect);
			
		clickEffect = Utility.TempInstantiate(transform, levelClickEffect);
		clickEffect.transform.Translate(new Vector3(0, 0, -5));

		foreach(LevelIcon lvl in requiredFinishedLevels){
			if(lvl.iconState != IconState.Finished){
				FlashRed();
				return;
			}				
		}

		if(LevelBuy != LevelBuyState.Bought && LevelBuy == LevelBuyState.None) {
			if(PurseDotCreator.instance.PurseDots.Count >= requiredWinPoints) {
				StartCoroutine(DoBuyLevel());
			} else {
				FlashRed();
			}
		} 

		if(LevelBuy == LevelBuyState.Bought && LevelFinishedCondition) {
			AudioManager.instance.PlaySound(SoundEvents.levelSelect);
			TouchOnMenuItem();
		}

	}

	/// <summary>
	/// Opens the level. In a demo, at the last demo level it instead shows the end-of-demo object
	/// when the menu accepts input. It also finishes any staggered map object reveal and enables
	/// the transparency adopters of the win points again.
	/// </summary>
	private void TouchOnMenuItem()
	{
        if(!LevelFinishedCondition || iconState == IconState.Locked) return;

		finishUnlockingMapObjectsImmediately = true;

        HapticFeedback.TouchOnMenuItem();
		
		if(IsDemoBuild && endOfDemoVersion){
			if(MainScript.instance.MenuControllable)
			{
				Instantiate(Globals.instance.endOfDemo);
			}
		} else {
			MainScript.instance.TouchOnMenuItem(levelInstanceId, this);

			for(int i=0; i<winPoints.Count; i++){
				if(winPoints[i]) winPoints[i].GetComponent<ParentTransparencyAdopter>().enabled = true;
				if(winPointOutlines[i]) winPointOutlines[i].GetComponent<ParentTransparencyAdopter>().enabled = true;
			}
		}
	}

	private const float blackFogFadeDuration = .5f;

	/// <summary>
	/// Showing creates the fog once, fades it in and raises OnFlashRed with true. Hiding fades it
	/// out and then raises OnFlashRed with false.
	/// </summary>
	private void FadeBlackFog (bool value) {
		if(value && !blackFog){
			blackFog = (GameObject)Instantiate(blackFogPrefab, transform.position, Quaternion.identity);
			blackFog.transform.parent = transform;
			StartCoroutine(blackFog.GetComponent<SpriteRenderer>().DoFadeIn(.5f));
			Utility.Trigger(OnFlashRed, true);
		} else if(!value && blackFog){
			StartCoroutine(DoFadeOutBlackFog());
		}
	}

	private IEnumerator DoFadeOutBlackFog () {
		yield return StartCoroutine(blackFog.GetComponent<SpriteRenderer>().DoFadeOut(.5f));
		Utility.Trigger(OnFlashRed, false);
	}


	private const float purchaseMusicDuckDuration = 1f;

    private bool skipBuyingLevel = false;

	public event Callback OnLevelFinished;
	public event Callback OnLevelBought;

	private const float purseDotsBuyInterval = 0.2f;
	private const float lockRotationDuration = .7f;

	/// <summary>
	/// Pays for the level. Menu input is blocked and the fog shown, then up to requiredWinPoints
	/// active purse dots fly into the placeholders and leave the purse list, 0.2 seconds apart
	/// unless skipped. After purchaseDuration the music ducks, the lock turns and fades, the state
	/// becomes Bought and input returns. With 3 required dots the default timings take about 0.6
	/// plus 1 second before the lock turns.
	/// </summary>
	private IEnumerator DoBuyLevel() {
		MainScript.instance.MenuControllable = false;
		FadeBlackFog(true);

		LevelBuy = LevelBuyState.Buying;

        if (!isTutorialLevel)
        {
            CenterCamera();
        }

        int i = 0;

		// Iterates over a copy because dots are removed from the purse list inside the loop.
		PurseDot[] tempPurseDots = new PurseDot[PurseDotCreator.instance.PurseDots.Count];
		PurseDotCreator.instance.PurseDots.CopyTo(tempPurseDots);

		Vector3 placeholderCachedScale = purseSettings.pursePlaceholderPrefab.transform.localScale;

		foreach(PurseDot pd in tempPurseDots) {
			if(i >= requiredWinPoints){ // Loose condition (if more dots than required)
				break;
			}

			if(!pd.gameObject.activeSelf){
				continue;
			}

			MainScript.instance.MenuControllable = false;
			// Placeholder i receives dot i, and the placeholder prefab's scale is passed as the
			// target size.
			pd.FlyToPosition(requiredPurseDots[i], placeholderCachedScale, purchaseDuration, true);

			PurseDotCreator.instance.PurseDots.Remove(pd);

			i++;

			if(!skipBuyingLevel) yield return new WaitForSeconds(purseDotsBuyInterval); // Delay each dot's movement after the last dot
		}

		yield return new WaitForSeconds(purchaseDuration);
		
		AudioManager.instance.FadeMusic(purseSettings.musicFadeOutAndInCurve, purchaseMusicDuckDuration);

        AudioManager.instance.TriggerSoundEvent(SoundEvents.fingerReleasedEvent, Vector3.zero);
        AudioManager.instance.PlaySound(SoundEvents.purchase);

		// Rotate key
		if(lockSymbol){
			yield return StartCoroutine(Utility.ProgressOverTime(delegate(float progress) {
				lockSymbol.transform.localRotation = Quaternion.Euler(new Vector3(0, 0, Globals.instance.purseDotFadeCurve.Evaluate(progress) * 135));
			}, lockRotationDuration));
			StartCoroutine(lockSymbol.GetComponent<ParentTransparencyAdopter>().DoFadeOut(.5f, true));
		}

		LevelBuy = LevelBuyState.Bought;

        FadeBlackFog(false);
        MainScript.instance.MenuControllable = true;

        // A touch during the purchase opens the level right away through IconTouched.
        if (skipBuyingLevel)
        {
            skipBuyingLevel = false;
            IconTouched();
        }
	}

	public void UpdateReferencedName(){
		if(referencedLevel) name = referencedLevel.name;
	}

	/// <summary>
	/// Keeps the object's name matched to the referenced level whenever the inspector changes.
	/// </summary>
	void OnValidate () {
		UpdateReferencedName();
	}

	/// <summary>
	/// Set only from the save entry in UpdateWinPoints.
	/// </summary>
	public int AchievedWinPoints { get; private set; }

	/// <summary>
	/// Sets the amount of achieved gold dots
	/// </summary>
	/// <value>The achieved gold dots.</value>
	public int AchievedGoldDots { get; private set; }

	private const float finishedLevelIconTouchGlowStrength = 1.8f;

	private const float fingerTouchMultiplicator = 1.5f;

	private const float highlightMultiplicator = 1.25f;

	private const float winPointsExpelInterval = 0.2f;

    /// <summary>
    /// Expels the newly earned points from index old onward, 0.2 seconds apart unless the primary
    /// button or Space is held. It then expels gold dots from oldGold up to the player's collected
    /// count, always 0.2 seconds apart. isExpellingWinPoints holds DoConnectToUnlockedLevels back
    /// in the meantime.
    /// </summary>
    private IEnumerator DoExpelWinPoints(int old, int oldGold) {
        isExpellingWinPoints = true;

        for (int i = old; i < AchievedWinPoints; ++i) {
			ExpelCopyOfWinPoint(i);

            if (!InputWrapper.GetMouseButton(0) && !Input.GetKey(KeyCode.Space)){
                yield return new WaitForSeconds(winPointsExpelInterval);
            }
		}

		for (int i = oldGold; i < Player.instance.numberOfCollectedGoldDots; ++i) {
			ExpelGoldDot();
			yield return new WaitForSeconds(winPointsExpelInterval);
		}

        isExpellingWinPoints = false;
    }

	public GameObject winPointsContainer;

	private const bool hideFifthWinPointOutline = true;

	/// <summary>
	/// Builds five win points once, fanned around the icon. Each is turned by its centred position
	/// times rotationFactor, pushed offset units outward and starts hidden. Each gets an outline
	/// with the same transform, and the fifth outline is scaled to zero.
	/// </summary>
	public void CreateWinPoints () {
		if(winPoints != null && winPoints.Count != 0) return;

        winPointsContainer = new GameObject("winPointsContainer");

        winPointsContainer.transform.parent = transform;
        winPointsContainer.transform.localScale = Vector3.one;
        winPointsContainer.transform.localPosition = Vector3.zero;

		var wps = LevelSelectionCreator.Instance.winPointSettings;

		for(int i=0; i<5; i++)
		{
			float cachedRotation = -Utility.CenteredPosition(i, 5) * wps.rotationFactor;

            GameObject next = Instantiate(wps.prefab) as GameObject;
            next.transform.parent = winPointsContainer.transform;
       		next.transform.localScale = wps.prefab.transform.localScale * wps.scale;
			next.transform.localPosition = new Vector3(0, 0, 0);
            next.transform.Rotate(new Vector3(0, 0, cachedRotation));
			next.transform.Translate(new Vector3(0, wps.offset, 0), Space.Self);
			next.SetActive(false);

			winPoints.Add(next);

            GameObject nextOutline = Instantiate(wps.outline) as GameObject;
			winPointOutlines.Add(nextOutline);
			nextOutline.transform.CopyFrom(next.transform);

			nextOutline.SetActive(false);

            if(hideFifthWinPointOutline && i == 4) { // Hides the fifth outline
                nextOutline.transform.localScale = Vector3.zero;
            }
		}
	}

	/// <summary>
	/// Refreshes the win points from the save entry and returns how many were newly earned: with 2
	/// before and 4 saved, points 2 and 3 are expelled and 2 is returned. Achieved points are
	/// shown, the others show outlines, and outlines that just appeared fade in. Expulsion is
	/// animated only on an active object after the first Update; otherwise every new dot goes to
	/// the purse at once.
	/// </summary>
	private int UpdateWinPoints () {

		CreateWinPoints();

        var e = SaveAndLoad.GetSaveEntry(levelInstanceId);
		int oldGold = AchievedGoldDots;
		int old = AchievedWinPoints;

		// Without a save entry the counts stay as they were, so nothing is expelled.
		if(e != null) {
            AchievedWinPoints = e.winPoints;
			AchievedGoldDots = e.goldDots;
		}

		TestFullPointsAchieved();

		for(int i=0; i<winPoints.Count; i++)
		{
			winPoints[i].SetActive(i < AchievedWinPoints);

			bool value = i >= AchievedWinPoints;
            bool before = winPointOutlines[i].activeSelf;

            winPointOutlines[i].SetActive(value);

			if(!before && value) {
				// Check if parenttransparencyadopter
				if(winPointOutlines[i].activeInHierarchy){
                    winPointOutlines[i].GetComponent<SpriteRenderer>().SetTransparency(0);
					ParentTransparencyAdopter ta = winPointOutlines[i].GetComponent<ParentTransparencyAdopter>();
					ta.enabled = true;
					StartCoroutine(ta.DoFadeIn(.5f));
				} else {
					winPointOutlines[i].GetComponent<SpriteRenderer>().SetTransparency(1);
				}
			}
        }

		// How many?
		int newlyAchieved = AchievedWinPoints - old;

        // THIS IS THE MAIN PART OF THIS METHOD START
		if (gameObject.activeInHierarchy && !isStarting) {
            StartCoroutine(DoExpelWinPoints(old, oldGold));
        } else {
	        for(int i = old; i < AchievedWinPoints; ++i) {
	            ExpelCopyOfWinPoint(i);
	        }

			for(int i = oldGold; i < AchievedGoldDots; ++i) {
					ExpelGoldDot();
			}
        }
        // THIS IS THE MAIN PART OF THIS METHOD END

		Utility.Trigger(WinPointsUpdated);

		return newlyAchieved;
	}

	private float timeAlive;
	private float fadeInDuration = 1f;

	/// <summary>
	/// Clears isStarting on the first frame. An unlocked icon fades in over one second, half opaque
	/// after 0.5 seconds, and handles touches, while a locked icon stays invisible. Then it updates
	/// the VR touch decay, the preview offset, preview loading by camera range for finished icons,
	/// the optional win-point colours and the icon sizes.
	/// </summary>
	void Update () {

		isStarting = false;

		// Update transparency after fading in
		if(iconState != IconState.Locked){
			if(!fadedIn) {
				timeAlive += Time.deltaTime;
				float prog = timeAlive / fadeInDuration;
				if(prog >= 1) fadedIn = true; 
				renderer2D.SetTransparency(Mathf.Clamp(prog, 0, 1));
			}
			
			CheckIfTouched();
		} else {
			renderer2D.SetTransparency(0);
		}

		// In VR the touch ring drains over vrTouchDuration seconds when not gazed at.
		// vrIconTouched is cleared each frame, so it would have to be set again every frame to
		// hold the progress.
		if (Player.instance.VrMode) {
			if (!vrIconTouched) {
				if (vrTouchDuration != 0) {
					VrTouchProgression -= Time.deltaTime / vrTouchDuration;
				} else {
					VrTouchProgression = 0;
				}
			}

			vrIconTouched = false;
		}

		// Update preview position
		UpdateLevelPreviewPosition();

		// Test if in close distance to camera
		if(iconState == IconState.Finished){
			TestIfCloseToCamera();
		}

		if(colorsDependOnAchievedWinPoints) {
			
			// Black marks the colour as not yet captured.
			if(initialColor == Color.black) { 
				initialColor = renderer2D.sharedMaterial.color;
			}

			// Indexed by AchievedWinPoints, so finishedLevelIconColors needs one entry per
			// possible count, six for 0 to 5. When pulsating, the colour swings toward
			// initialGlowColor as sin(time), mapped to 0..1, passes through colorLerpCurve.
			Color c = finishedLevelIconColors[AchievedWinPoints];
			if(colorsPulsate) c = Color.Lerp(finishedLevelIconColors[AchievedWinPoints], initialGlowColor, colorLerpCurve.Evaluate(Mathf.Sin(Time.time) * 0.5f + 0.5f));

			FinishedLevelIcon.GetComponent<SpriteRenderer> ().material.SetColor ("_GlowColor", c);
		}

		UpdateIconSizes();
	}

	bool closeToCamera = true;

	private const float maxVisibilityRange = 200f;
	private const float closeToCameraThreshold = 600f;

	private const float levelPreviewDepthEffect = .94f;

	/// <summary>
	/// Works only in the MapDrag zoom level while not zooming or dragging. The preview is unloaded
	/// once the icon is 600 units or more from the camera on either axis, and loaded again when it
	/// returns inside that square. closeToCamera starts true, so the first far check unloads.
	/// </summary>
	void TestIfCloseToCamera () {
		if(LevelSelectionCreator.Instance.currentZoomLevel != LevelSelectionCreator.ZoomLevels.MapDrag || LevelSelectionCreator.Instance.IsZooming != LevelSelectionCreator.Zooming.None || MapDrag.instance.IsBeingDragged()) return;
		
		offset = transform.position - MainScript.instance.mainCam.transform.position;
		
		bool x = Mathf.Abs(offset.x) < closeToCameraThreshold;
		bool y = Mathf.Abs(offset.y) < closeToCameraThreshold;
		
		if(!x || !y){
			// Does not need to be loaded anymore
            // Level preview must be unloaded if not in range
            if (closeToCamera){
				closeToCamera = false;
				UnloadLevelPreview();
			}
		} else if(x && y && ! closeToCamera){
            // Level preview must be loaded if in range
            closeToCamera = true;
			CreateLevelPreview();
		}
	}

	/// <summary>
	/// Shifts the preview texture for a depth effect while the icon is within 30% beyond the screen
	/// edges. The offset is 6% of the icon's distance from the screen centre, divided by its scale
	/// and weighted by levelPreviewDepthEffectCurve. An icon 100 units right of centre at scale 1
	/// gives _OffsetX 6 with the default curve.
	/// </summary>
	void UpdateLevelPreviewPosition () {
		if(levelPreview && levelPreviewRendererMat){
            Vector3 pos = MainScript.instance.mainCam.WorldToScreenPoint(transform.position);
            pos = Extensions2D.NormalizeToScreenPosition(pos);

			if(pos.x > -.3f && pos.x < 1.3f && pos.y > -.3f && pos.y < 1.3f){

				Vector2 middleOfScreen = MainScript.instance.mainCam.ScreenToWorldPoint(new Vector2(Screen.width/2, Screen.height/2));
				Vector2 levelOffset = (Vector2)transform.position - middleOfScreen;

				Vector2 levelScale = transform.localScale;
				Vector2 result = (Vector2)transform.position - (middleOfScreen + levelOffset * levelPreviewDepthEffect);

				result = new Vector2(result.x / levelScale.x, result.y / levelScale.y);

				result *= levelPreviewDepthEffectCurve.Evaluate(result.magnitude * 2);

				levelPreviewRendererMat.SetFloat("_OffsetX", result.x);
				levelPreviewRendererMat.SetFloat("_OffsetY", result.y);
			}
		}
	}

	/// <summary>
	/// The default curve is 1 everywhere, so the offset is unweighted.
	/// </summary>
	public AnimationCurve levelPreviewDepthEffectCurve = AnimationCurve.Linear(0, 1, 1, 1);

	private bool touchOkayLastFrame;

	/// <summary>
	/// A touch counts when the level is bought or being bought, or when the purse covers the price.
	/// Unlocked icons speed their animation by 1.5 while the touch holds. Finished icons glow on
	/// the first accepted frame and call ApplySharedMaterial on the first frame without one.
	/// isTouched is cleared here, so it has to be set again each frame.
	/// </summary>
	void CheckIfTouched () {
		// Check if touched
		bool touchOkay = isTouched && (LevelBuy != LevelBuyState.None || PurseDotCreator.instance.PurseDots.Count >= requiredWinPoints);

		if(iconState == IconState.Unlocked && UnfinishedLevelIconAnimation) {
			if(LevelFinishedCondition) {
				UnfinishedLevelIconAnimation.multiplicator = touchOkay ? fingerTouchMultiplicator : 1f;
			}
		} else if(iconState == IconState.Finished) {
			if(touchOkay && !touchOkayLastFrame) {
				if(LevelFinishedCondition) {
					FinishedLevelIcon.GetComponent<SpriteRenderer>().material.SetFloat("_GlowStrength", finishedLevelIconTouchGlowStrength);
				}
			} else if(!touchOkay && touchOkayLastFrame) {
				Utility.Log("Touch finished");
				FinishedLevelIcon.GetComponent<SpriteRenderer>().ApplySharedMaterial();
			}
		}

		touchOkayLastFrame = touchOkay;

		isTouched = false;
	}

	/// <summary>
	/// Returns the normalized sum of directions to the unlock targets. It is zero once lines are
	/// drawn or when the directions cancel out.
	/// </summary>
	Vector3 GetAverageDirectionOfNextLevels () {
		Vector3 returnValue = Vector3.zero;

		if(!connectedToUnlockedLevels){
			foreach(var next in unlockLevels){
				returnValue += next.transform.position - transform.position;
			}

			if(returnValue != Vector3.zero){
				returnValue = returnValue.normalized;
			}
		} else {
			return returnValue;
		}

		return returnValue;
	}

	private Material levelPreviewRendererMat;
	public bool unlockOffsetControls = false;

	public bool autoSelect = false;

	public string achievementOnFinishAndroid;
	public string achievementOnFinish;

	public LevelPreviewSettings levelPreviewSettings;

	public GameObject overrideTargetCameraPosition;
	public Transform overrideZoomOutPosition;
	public bool doNotOverrideOnTVOS = false;

	/// <summary>
	/// Copies the referenced level's id when it differs, unlike the check in Awake, which only
	/// logs.
	/// </summary>
	public void UpdateLevelInstanceId () {
		if(referencedLevel && levelInstanceId != referencedLevel.GetLevelInstanceId()){
			Utility.Log(name + " level id changed to " + referencedLevel);
			levelInstanceId = referencedLevel.GetLevelInstanceId();
		}
	}

	private bool connectedToUnlockedLevels = false;

	/// <summary>
	/// Draws the icon in the editor as a wire circle of radius 45, with white lines to regular
	/// unlock targets and yellow lines to gold ones.
	/// </summary>
	void OnDrawGizmos () {
		Gizmos.DrawWireSphere(transform.position, 45);

		Gizmos.color = new Color(1, 1, 1, 0);
		Gizmos.DrawSphere(transform.position, 45);
		Gizmos.color = Color.white;

		foreach(LevelIcon next in unlockLevels){
			if(!next) continue;
			Gizmos.DrawLine(transform.position, next.transform.position);
		}

		foreach(LevelIcon next in goldUnlockLevels){
			if(!next) continue;
            Gizmos.color = Color.yellow;
            Gizmos.DrawLine(transform.position, next.transform.position);
            Gizmos.color = Color.white;
        }       
    }

    /// <summary>
    /// Removes the subscriptions made in Awake and Start; the static events would otherwise keep
    /// calling this destroyed icon.
    /// </summary>
    void OnDestroy() {
        WinPointsUpdated -= WinPointsUpdatedCallback;

        if(isFinalLevel) {
            Credits.OnCreditsEnded -= CreditsEnded;
        }

        LevelSelectionCreator.Instance.OnZoomingOutFully -= ZoomingOutFully;
        LevelSelectionCreator.Instance.OnZoomingBackIn -= ZoomingBackIn;

		OnSwitchToRectangularLevels -= SwitchToRectangularLevels;
		OnUseFilledLevelIconsChanged -= HandleOnUseFilledLevelIconsChanged;
		MapSelection.clickEvent -= IconTouched;
	}

	public static event Callback WinPointsUpdated;
	public static bool flashOrb = true;
	public GameObject iconUnlockedEffect;

	public static event BoolCallback OnFlashRed;

	/// <summary>
	/// Static switches read in Update to tint finished icons by the number of earned points.
	/// </summary>
	public static bool colorsDependOnAchievedWinPoints = false;
	public static bool colorsPulsate = false;

	public AnimationCurve colorLerpCurve;
	public Color[] finishedLevelIconColors;

    /// <summary>
    /// Replaces both icon sprites with rectLevelIcon, and reading both properties creates any icon
    /// that is missing.
    /// </summary>
    void SwitchToRectangularLevels () {
		UnfinishedLevelIcon.GetComponent<SpriteRenderer>().sprite = rectLevelIcon;
		FinishedLevelIcon.GetComponent<SpriteRenderer>().sprite = rectLevelIcon;
	}

	public Sprite filledLevelIcon;
	public Sprite rectLevelIcon;
	public Sprite outlinedLevelIcon;

	public static Callback OnSwitchToRectangularLevels;

	private GameObject levelBuyEffectInstance;

	public PurseSettings purseSettings;

	GameObject levelPreview;

	ParentTransparencyAdopter levelPreviewPta;

	public static GameObject lastSelected;
	
	GameObject mask;

	/// <summary>
	/// Cleared by the first Update. While it is true, win points are expelled at once and without
	/// sound.
	/// </summary>
	bool isStarting = true;

	public bool useLevelPreviewMask;
	public GameObject levelPreviewMask;

	[Serializable]
	public class LevelPreviewSettings {
		public DisplayType displayType;
		public GameObject quadPrefab;

		public enum DisplayType {
			Quad,
			Sprite
		}
	}
		

	/// <summary>
	/// Holds the runtime texture and sprite so that UnloadLevelPreview can destroy them.
	/// </summary>
	class LevelPreview {
	    public Texture2D spriteTex;
		public Sprite sprite;
	}

	LevelPreview levelPreviewRes = new LevelPreview();

	Color initialColor = Color.black;

	public bool showLevelPreview = true;
}
