/*
 * Central per-scene controller for a level-based game: it keeps a map from level instance id to
 * the inactive source level objects, tracks which level is current, and turns that level into play
 * by cloning it into a temporary copy. Awake prepares the user id, device info, the level map,
 * saved progress and the level to start from. RestartLevel then rebuilds play from the source
 * object, resetting timers, player state and the start position. Level changes go through
 * TouchOnMenuItem, TriggerNextLevel/TriggerLevel or DoLoadCurrentLevel, which loads a world scene
 * additively when the level is not in the map yet. The normalized game speed drives the pause and
 * resume events, the game clocks advanced in Update and the black-mask transparency. DrawMenu and
 * DrawTestOptions hold developer buttons that flip these settings at runtime.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

using System.Linq;
using Debug = UnityEngine.Debug;

using DarkTonic.MasterAudio;

using KeyCode = UnityEngine.KeyCode;
using Object = UnityEngine.Object;
using GameObject = UnityEngine.GameObject;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

/// <summary>
///  This script is the main script. Only one instance should be inside the whole scene.
/// </summary>
public class MainScript : MonoBehaviour
{
	/// <summary>
	/// SetTrails sets this to false during Awake, overriding whatever value the inspector holds.
	/// </summary>
	public bool usePostProcessingEffectForTrails;

	//For zooming-in on small devices
	const float zoomInOnSmallDevices = 0.35f;
	const float TVOSMapZoom = 0.6f;

	const float pausedTransparency = 0.55f;
	/// <summary>
	/// Lerp target for the pause mask. At full MaxBornPercentage the mask reaches 0.6 alpha when
	/// the game is fully paused.
	/// </summary>
	const float levelPauseMaskTransparency = 0.6f;

	public TutorialLines showTutorialLines = TutorialLines.ShowInFirstLevel;

	public float startAreaRadius = 3.0f;

	//Copy of the level in the scene to allow an edit of the level at runtime
	const string temporaryLevelCopyName = "temporary level copy";

	/// <summary>
	/// Endpoint passed to WebUtility.SendInformationToServer each time SaveLevelProgression stores
	/// a result.
	/// </summary>
	public const string urlPathAddData = "203.0.113.10/dotavoid/add_data.php";
	public const string urlPathAddLevelInfo = "203.0.113.10/dotavoid/add_level_info.php";

	//for singleton usage
	public static MainScript instance;

	//This is where the player spawns to play the restart animation for example

	[HideInInspector]
	public Vector3 startAreaPos;
	/// <summary>
	/// Level instance id, not a list index. The same value keys both levels and
	/// LevelSelectionCreator.Instance.levelIcons.
	/// </summary>
	private int _currentLevelId;

	/// <summary>
	/// Normalized speed, where 0 means paused. GameSpeed scales it by standardGameSpeed.
	/// </summary>
	float gameSpeed;
	int userId;

	//may be needed to set standard gate positions at some point
	[HideInInspector]
	public List<PurseDot> reserveDots = new List<PurseDot>();
	/// <summary>
	/// Every body in this list is pushed by AddExplosionForce.
	/// </summary>
	[HideInInspector]
	public List<Rigidbody2D> rigidbodies = new List<Rigidbody2D>();
	public Camera mainCam;
	[HideInInspector]
	public int globalNumberOfDots;
	/// <summary>
	/// Awake switches these off on builds whose branch is not Develop. The deleteSaves flag is
	/// cleared once Awake has applied it.
	/// </summary>
	public DeveloperSettings developerSettings = new DeveloperSettings();


	public GameObject simplePlaybackPrefab;
	public bool replayMode = false;


	/// <summary>
	/// Sum of speed-scaled frame times since ResetGameTime. Update advances it and RestartLevel
	/// zeroes it.
	/// </summary>
	float gameTime;
	/// <summary>
	/// Like gameTime, but each frame is also weighted by a tenth of the player's smoothed speed.
	/// Only the TimeLabyrinth world reads it.
	/// </summary>
	float gameTimeWithSpeed;
	/// <summary>
	/// Real Time.time at the last restart, used by CurrentTimeSinceLastLevelStart.
	/// </summary>
	float timeAtLastLevelStart;

	/// <summary>
	/// Multiplier on top of the normalized speed. The debug button "Speed +1" raises it by one per
	/// press.
	/// </summary>
	public float standardGameSpeed = 1;

	/// <summary>
	/// Live clone of the current level. RestartLevel destroys it and makes a new one each time,
	/// while the source object in levels stays inactive.
	/// </summary>
	GameObject tempCopy;

	/// <summary>
	/// Text between the first and second "__" of the source level's name.
	/// </summary>
	string _levelName;

	//Fade out
	float _gameTransparency;
	/// <summary>
	/// Overlay whose enabled state and alpha are driven by UpdateCurrentTransparency and the InGame
	/// setter.
	/// </summary>
	public SpriteRenderer blackMask;

	/// <summary>
	/// Per-frame cache of the world transparency that GameTransparency returns outside the Winning
	/// state.
	/// </summary>
	float _currentTransparency = 0;
	bool showUnitsOnPause = true;
	/// <summary>
	/// Starts at -1, a value Time.time never has, so the first read of GameTransparency always
	/// recomputes.
	/// </summary>
	float lastGameTransparencyUpdate = -1;

	/// <summary>
	/// When false, UpdateCurrentTransparency forces the world to stay fully opaque whatever the
	/// speed.
	/// </summary>
	public bool transparencyDependsOnGameSpeed = true;

	/// <summary>
	/// Both fields are set together in the GameState setter, so they hold the same value.
	/// lastGameState is the one used for change detection.
	/// </summary>
	GameState gameState;
	GameState lastGameState;

	public bool testInEditor;

	GameObject startArea;
	/// <summary>
	/// PPTrailEffectActivated enables or disables the CustomBlurRenderTexture component on this
	/// camera.
	/// </summary>
	public CustomBlur particleCamera;
	public bool sendAnonymousData;

	public float gameStopDelay = 2;
	public float gameStartDelay = 1;

	public delegate void LevelRestarted();
	/// <summary>
	/// Invoked in list order as the last step of RestartLevel, after the new copy, start position
	/// and player counters are set.
	/// </summary>
	public List<LevelRestarted> levelRestartedCallback = new List<LevelRestarted>();

	/// <summary>
	/// Raised by the GameSpeed setter only when the speed crosses zero: OnGamePaused when it
	/// becomes 0, OnGameResumed when it leaves 0.
	/// </summary>
	public event Callback OnGamePaused;
	public event Callback OnGameResumed;

	/// <summary>
	/// RestartLevel sets this and the next LateUpdate clears it, so it is true only for the rest of
	/// the frame the copy was made in.
	/// </summary>
	bool settingTempCopy = false;

	public Player player;
	public bool savePlayerDataOffline = true;

	/// <summary>
	/// Filled by FillLevelList, which keys each object by its GetLevelInstanceId and deactivates it
	/// so only clones are visible during play.
	/// </summary>
	public Dictionary<int, GameObject> levels = new Dictionary<int, GameObject>();

	/// <summary>
	/// Parented under each new level copy and detached before the old copy is destroyed, so it
	/// outlives every restart.
	/// </summary>
	public GameObject levelIndependentObjects;
	public GameObject menuBackgroundPrefab;

	GameObject worldContainer;
	/// <summary>
	/// Instantiated in Awake when the scene has no MasterAudio component.
	/// </summary>
	public GameObject soundPrefab;
	public GameObject guiContainer;

	public GameObject loadingScreen;

	[HideInInspector]
	public SpriteRenderer[] worldSpriteRenderers;

	/// <summary>
	/// Created in Awake. Its screen size decides the small-device map zoom.
	/// </summary>
	public DeviceInfo deviceInfo;

	public bool isTVOS;

	/// <summary>
	/// Taken lazily from mainCam.targetTexture the first time it is non-null.
	/// </summary>
	RenderTexture _gameRenderTexture;

	public bool screenshotMode;
	/// <summary>
	/// When set, CreateScreenBox adds a LockToPlayer component to the screen box.
	/// </summary>
	public bool cameraLockedToPlayer;

	/// <summary>
	/// TouchOnMenuItem ignores touches while this is true.
	/// </summary>
	private bool _inTransition;
	public int levelsWon;
	public event StateCallback OnStateChanged;

	GameObject screenBox;
	/// <summary>
	/// Awake creates this list empty. Each Update zeroes the velocity and angular velocity of every
	/// body still in it.
	/// </summary>
	List<Rigidbody2D> kinematicRigidbodies;
	public Sprite black;

	/// <summary>
	/// -1 means unset. FillLevelList then takes the first level it finds whose name contains "001".
	/// </summary>
	public int currentFirstLevelId = -1;

	/// <summary>
	/// Runs the animated variant of TriggerNextLevel and TriggerLevel.
	/// </summary>
	public LevelTransition levelTransition;
	public event Callback OnLevelProgressionSaved;

	/// <summary>
	/// Captured from the camera in Awake, before any zoom changes it. The width is this value times
	/// the screen aspect.
	/// </summary>
	[HideInInspector]
	public float standardOrthographicHeight;
	[HideInInspector]
	public float standardOrthographicWidth;

	/// <summary>
	/// Its texture offset scrolls in Update and is reset to zero on quit, so the accumulated offset
	/// does not remain on the shared material.
	/// </summary>
	public Material connectionLineSharedMaterial;

	bool _menuControllable = false;
	/// <summary>
	/// Guard so that only one DoLoadCurrentLevel coroutine loads a scene at a time.
	/// </summary>
	bool loadCoroutineStarted;

	public GUIStyle guiHeadingStyle;
	public GUIStyle guiStyle;
	public GUISkin mainGuiSkin;
	/// <summary>
	/// Chooses between the main debug menu and the test options. The "Test Options" and "Back"
	/// buttons switch it.
	/// </summary>
	MenuType menuType = MenuType.Main;

	bool showScenes = false;
	[HideInInspector]
	public bool videoMode;
	bool showTimer = false;

	/// <summary>
	/// Render toggles and the lens flare camera. Its LensFlareScript is fetched lazily.
	/// </summary>
	public RenderSettings renderSettings;
	public Various various = new Various();

	public Handedness handedness = Handedness.Unassigned;

	/// <summary>
	/// Pages of the developer menu.
	/// </summary>
	enum MenuType
	{
		Main,
		TestOptions,
	}

	enum LockType
	{
		None,
		X,
		Lock,
	}

	/// <summary>
	/// Modes for when tutorial lines are shown.
	/// </summary>
	public enum TutorialLines
	{
		Disabled,
		ShowInFirstLevel,
		Show,
	}

	public delegate void StateCallback(GameState state);

	/// <summary>
	/// Hand sprite shown by the "Fingers" test button.
	/// </summary>
	public GameObject hand;
	public AudioClip soundTest;

	/// <summary>
	/// Linear scan comparing each stored object's instance id. It returns null instead of throwing
	/// when nothing matches.
	/// </summary>
	public GameObject GetLevel(int instanceId)
	{
		foreach (var level in levels.Values)
		{
			if (level.GetLevelInstanceId() == instanceId)
			{
				return level;
			}
		}
		return null;
	}

	/// <summary>
	/// Replaces the map zoom threshold zoomLevels[1], which InMap also uses, with 0.35 on small
	/// screens.
	/// </summary>
	void ChangeZoomLevelOnSmallDevices()
	{
		if (deviceInfo.ScreenSize == DeviceInfo.ScreenSizeType.Small)
			LevelSelectionCreator.Instance.zoomLevels[1] = zoomInOnSmallDevices;
	}

	/// <summary>
	/// The setter is private. Assigning it only records the id; loading or restarting is done by
	/// the callers that set it.
	/// </summary>
	public int CurrentLevelId
	{
		get
		{
			return _currentLevelId;
		}
		private set
		{
			_currentLevelId = value;
		}
	}

	//this is soley for testing
	public void UnlockAllLevels()
	{
		// Marks every non-final icon finished immediately. Final-level icons keep their state.
		foreach (var level in LevelSelectionCreator.Instance.levelIcons.Values)
		{
			if (!level.isFinalLevel)
				level.SetIconState(IconState.Finished, true);
		}

		// -1 means no level has been played. Recording the current one makes
		// InFirstLevelForTheFirstTime false afterwards.
		if (SaveAndLoad.LastPlayedLevelId == -1)
			SaveAndLoad.LastPlayedLevelId = CurrentLevelId;
	}

	/// <summary>
	/// Set by each RestartLevel to whether a save entry already exists for the level.
	/// </summary>
	public bool LevelHasBeenBeaten
	{
		get;
		private set;
	}

	/// <summary>
	/// Logs a warning and returns null when the current id has no icon. The matching level object,
	/// if present, is passed as the log context.
	/// </summary>
	public LevelIcon CurrentLevelIcon
	{
		get
		{
			if (!LevelSelectionCreator.Instance.levelIcons.ContainsKey(CurrentLevelId))
			{
				Debug.LogWarning(CurrentLevelId + " not present in dictionary.", levels.ContainsKey(CurrentLevelId) ? levels[CurrentLevelId] : null);
				return null;
			}

			return LevelSelectionCreator.Instance.levelIcons[CurrentLevelId];
		}
	}

	/// <summary>
	/// Undoes the offset scrolled by Update on the shared connection-line material.
	/// </summary>
	void OnApplicationQuit()
	{
		if (connectionLineSharedMaterial != null)
			connectionLineSharedMaterial.mainTextureOffset = Vector2.zero;
	}

	/// <summary>
	/// The running clone, not the inactive source in levels.
	/// </summary>
	public GameObject CurrentLevelObject
	{
		get
		{
			return tempCopy;
		}
	}

	public string CurrentLevelName
	{
		get
		{
			return _levelName;
		}
	}

	/// <summary>
	/// Inverse-square push away from origin. For example, strength 2 and a body 2 units away give
	/// sqrMagnitude 4, multiplier 0.5 and a force of 0.5 × 5000 = 2500 along the unit direction.
	/// </summary>
	public void AddExplosionForce(Vector3 origin, float strength)
	{
		foreach (var rigidbody in rigidbodies)
		{
			Vector3 offset = rigidbody.transform.position - origin;
			Vector3 direction = offset.normalized;

			float multiplier = strength / (offset.sqrMagnitude);

			rigidbody.AddForce(direction * multiplier * 5000f);
		}
	}

	public int UserId
	{
		get
		{
			return userId;
		}
	}

	/// <summary>
	/// Throws KeyNotFoundException when the id is not in levels.
	/// </summary>
	public int LevelIdToInstanceId(int level)
	{
		return levels[level].GetLevelInstanceId();
	}

	/// <summary>
	/// Looks up the icon and passes its world, cast to int, to the additive scene loader. It
	/// returns false without loading when no icon exists; Unity's bool conversion also treats a
	/// destroyed icon as missing.
	/// </summary>
	bool LoadLevelWithId(int id)
	{
		LevelIcon levelIcon;
		LevelSelectionCreator.Instance.levelIcons.TryGetValue(id, out levelIcon);

		if(!levelIcon)
		{
			Utility.LogError("Could not find level icon referring to the id");
			return false;
		}
		AdditiveLevelLoader.instance.LoadSceneAdditivelyAsync((int)levelIcon.world);
		return true;
	}


	/// <summary>
	/// Only direct children of the source level are searched, and the position is local to that
	/// level. Zero is returned with an error when no child is tagged StartArea.
	/// </summary>
	public Vector3 GetStartAreaPos(int level)
	{
		foreach (Transform t in levels[level].transform)
		{
			if (t.tag == "StartArea")
			{
				return t.localPosition;
			}
		}

		Utility.LogError("No start area found in this level.");
		return Vector3.zero;
	}

	/// <summary>
	/// Returns whether an id already existed. Awake treats false as the first launch.
	/// </summary>
	bool CreateOrGetUserId()
	{
		bool userIdExisted = false;
		userId = Utility.CreateOrGetUserId(ref userIdExisted);
		return userIdExisted;
	}

	public float GameSpeedNormalized
	{
		get
		{
			return gameSpeed;
		}
	}

	/// <summary>
	/// The getter returns the scaled speed, but the setter stores the value as the normalized
	/// speed. With standardGameSpeed 2, setting 2 reads back as 4.
	/// </summary>
	public float GameSpeed
	{
		get
		{
			return gameSpeed * standardGameSpeed;
		}
		set
		{
			// A change from 0.5 to 1 raises nothing. Only a change to 0 or away from 0 fires an
			// event.
			if (gameSpeed != value)
			{
				if (value == 0)
					Trigger(OnGamePaused);
				else if (gameSpeed == 0)
					Trigger(OnGameResumed);

				gameSpeed = value;
			}
		}
	}

	void Trigger(Callback handler)
	{
		if (handler != null)
			handler();
	}

	/// <summary>
	/// Frame time scaled by the effective speed. For example, 0.016 s at normalized speed 0.5 and
	/// standard speed 1 gives 0.008.
	/// </summary>
	public float CurrentDeltaTime
	{
		get
		{
			return Time.deltaTime * GameSpeed;
		}
	}

	/// <summary>
	/// Called by RestartLevel before the new copy is made.
	/// </summary>
	void ResetGameTime()
	{
		gameTime = 0;
		gameTimeWithSpeed = 0;
		timeAtLastLevelStart = Time.time;
	}

	public float CurrentGameTime
	{
		get
		{
			return gameTime;
		}
	}

	/// <summary>
	/// Same value as CurrentDeltaTime, read through the static instance instead of this object.
	/// </summary>
	public float CurrentGameDeltaTime
	{
		get
		{
			return Time.deltaTime * instance.GameSpeed;
		}
	}

	/// <summary>
	/// Only the TimeLabyrinth world returns the player-speed-weighted clock. Every other world
	/// returns gameTime.
	/// </summary>
	public float CurrentGameTimeWithSpeed
	{
		get
		{
			if (CurrentLevelIcon.world == Worlds.TimeLabyrinth)
			{
				return gameTimeWithSpeed;
			}
			return CurrentGameTime;
		}
	}

	public float CurrentTimeSinceLastLevelStart
	{
		get
		{
			return Time.time - timeAtLastLevelStart;
		}
	}

	/// <summary>
	/// Caches the world transparency for the current frame and drives the black mask.
	/// </summary>
	public void UpdateCurrentTransparency()
	{
		lastGameTransparencyUpdate = Time.time;

		// The base transparency is the normalized speed, so a paused game starts from 0.
		_currentTransparency = GameSpeedNormalized;
		if (!Utility.State(GameState.Dying))
		{
			// Here the world stays opaque and the mask darkens instead. Alpha = (1 − speed) ×
			// lerp(1, 0.6, born): speed 0 and born 1 give 0.6, speed 0.5 and born 0 give 0.5. The
			// mask is enabled whenever the speed is not exactly 1.
			if (showUnitsOnPause && Player.instance.MaxBornPercentage > 0)
			{
				_currentTransparency = 1;
				blackMask.enabled = GameSpeedNormalized != 1;
				float transparency = Mathf.Lerp(1, levelPauseMaskTransparency, Player.instance.MaxBornPercentage);
				if (Utility.State(GameState.Dying))
					blackMask.SetTransparency(Player.instance.respawnProgress);
				else
					blackMask.SetTransparency((1 - GameSpeedNormalized) * transparency);
			}
		}
		else
		{
			// While dying, the mask follows the respawn progress and is hidden only while that
			// progress is exactly 0.
			blackMask.enabled = (Player.instance.respawnProgress != 0);
			blackMask.SetTransparency(Player.instance.respawnProgress);

		}

		// Applied last so it overrides every case above.
		if (!transparencyDependsOnGameSpeed)
			_currentTransparency = 1;
	}

	/// <summary>
	/// In the Winning state this returns the value last assigned through the setter. In every other
	/// state it returns the per-frame cache, and assignments are ignored there.
	/// </summary>
	public float GameTransparency
	{
		get
		{
			switch (GameState)
			{
				case GameState.Winning:
				{
					return _gameTransparency;
				} 
				default:
				{
					// Recomputes at most once per frame, however often the property is read.
					if (Time.time != lastGameTransparencyUpdate)
					{
						UpdateCurrentTransparency();
					}
					return _currentTransparency;
				}
			}
		}
		set
		{
			_gameTransparency = value;
		}
	}

	/// <summary>
	/// Assigning the current state again raises no OnStateChanged.
	/// </summary>
	public GameState GameState
	{
		get
		{
			return gameState;
		}
		set
		{
			if (value != lastGameState)
			{
				gameState = value;
				lastGameState = gameState;

				if (OnStateChanged != null)
					OnStateChanged(value);

			}
		}
	}

	/// <summary>
	/// Clears both blur buffers when they exist, so accumulated blur from the previous run is
	/// discarded.
	/// </summary>
	void ClearBackgroundBuffer()
	{
		if (CustomBlur.instance != null)
			CustomBlur.instance.ClearBuffer();
		if (CustomBlurRenderTexture.instance != null)
			CustomBlurRenderTexture.instance.ClearBuffer();
	}

	/// <summary>
	/// Logs and resets a non-zero local position or non-identity rotation on the source level, so
	/// clones start from the origin. Scale is not touched here.
	/// </summary>
	void CheckLevelForSanity(GameObject level)
	{
		//the below are actually sanity checks
		if (level.transform.localPosition != Vector3.zero)
		{
			Debug.LogError("Level " + level.name + " is not positioned correctly.", level);
			level.transform.localPosition = Vector3.zero;
		}
		if (level.transform.localRotation != Quaternion.identity)
		{
			Debug.LogError("Level " + level.name + " is not rotated correctly.", level);
			level.transform.localRotation = Quaternion.identity;
		}
	}

	#region Restart

	/// <summary>
	/// Rebuilds play of the current level from its inactive source object.
	/// </summary>
	public void RestartLevel()
	{
		// When the level is not loaded yet, the scene-loading coroutine runs instead, and it calls
		// Player.Die once loading finishes.
		if (!levels.ContainsKey(CurrentLevelId))
		{
			Debug.LogWarning("The levels list does not contain the key " + CurrentLevelId + "! Trying to load current level.");

			StartCoroutine(DoLoadCurrentLevel(CurrentLevelId));
			return;
		}

		if (AudioManager.instance)
			AudioManager.instance.TriggerSoundEvent(SoundEvents.fingerReleasedEvent, transform.position);


		ClearBackgroundBuffer();

		// The player is detached first because destroying the copy also destroys its children.
		Player.instance.transform.parent = null;

		if (levelIndependentObjects)
		{
			levelIndependentObjects.transform.parent = null;
		}

		// Destroy only takes effect at the end of the frame, so the old copy still exists during
		// the rest of this method.
		if (tempCopy)
			Destroy(tempCopy);

		// Deactivating every active Level and LevelInactive object, including the old copy, means
		// the tag search for StartArea below only finds objects inside the new copy, since tag
		// searches skip inactive objects.
		foreach (var holder in GameObject.FindGameObjectsWithTag("Level"))
			holder.SetActive(false);

		foreach (var holder in GameObject.FindGameObjectsWithTag("LevelInactive"))
			holder.SetActive(false);

		ResetGameTime();

		// Checked on the source before cloning, so the clone inherits the corrected transform.
		CheckLevelForSanity(levels[CurrentLevelId]);

		Player.instance.collectedDots.Clear();
		tempCopy = Instantiate(levels[CurrentLevelId]);

		tempCopy.name = temporaryLevelCopyName;
		tempCopy.SetActive(true);

		string levelName = levels[CurrentLevelId].name;
		// A name such as "A__B" yields "B". A name without "__" yields "Wrong format".
		var nameParts = levelName.Split(new string[] { "__" }, StringSplitOptions.None);
		if (nameParts.Length >= 2)
			_levelName = nameParts[1];
		else
			_levelName = "Wrong format";

		// Reattached at the copy's origin so it moves with the new level.
		if (levelIndependentObjects)
		{
			levelIndependentObjects.transform.parent = tempCopy.transform;
			levelIndependentObjects.transform.localPosition = Vector3.zero;
		}

		settingTempCopy = true;

		// Sets the renderer transparency of all children to 0, so the copy starts invisible.
		DeactivateChildrenSpriteRenderers(tempCopy.transform);

		// The tagged object's local position is stored, then the object is destroyed so it does
		// not stay in the running level.
		startArea = GameObject.FindGameObjectWithTag("StartArea");

		if (startArea != null)
		{
			startAreaPos = startArea.transform.localPosition;
			Destroy(startArea);
		}
		else 
		{
			Utility.LogError("No start area found in this level.");
		}

		GameState = GameState.Alive;

		Player.instance.SetPlayerToStartPosition();

		// The gold-dot count starts at the best result recorded on the icon, or at 0 when there is
		// no icon.
		if (CurrentLevelIcon)
			Player.instance.numberOfCollectedGoldDots = CurrentLevelIcon.AchievedGoldDots;
		else
			Player.instance.numberOfCollectedGoldDots = 0;

		Player.instance.collectedCollectables.Clear();

		if (InGame)
			renderSettings.LensFlareScript.Activate(renderSettings.lensFlareActivationDuration);

		// A save entry exists only once progression has been saved for this id.
		LevelHasBeenBeaten = (CurrentSaveEntry != null);

		// Listeners run after all player and level state has been reset.
		foreach (var callee in levelRestartedCallback)
			callee();

		GoogleAnalyticsHandler.SendLevelStarted();
	}

	#endregion

	/// <summary>
	/// Reads the component from the source object in levels, not from the running copy.
	/// </summary>
	public LevelAttributes CurrentLevelAttributes
	{
		get
		{
			if (!levels.ContainsKey(CurrentLevelId))
			{
				Debug.LogWarning("Current level id " + CurrentLevelId + " not found");
				return null;
			}

			return levels[CurrentLevelId].GetComponent<LevelAttributes>();
		}
	}

	/// <summary>
	/// Updates or creates the save entry first, so every later step sees the new values. Listeners,
	/// analytics, the optional local log file and the server then receive it in that order.
	/// </summary>
	public void SaveLevelProgression()
	{
		XMLSaveEntry entry = SaveAndLoad.GetOrCreateSaveEntry(CurrentLevelId);
		entry.UpdateValues();

		Utility.Log("Saved level progression");
		Utility.Trigger(OnLevelProgressionSaved);

		GoogleAnalyticsHandler.SendLevelCompletion(entry);

		if(savePlayerDataOffline)
			SaveLogFile.Save(entry);

		WebUtility.SendInformationToServer("WIN", urlPathAddData, entry);
	}

	void DeactivateChildrenSpriteRenderers(Transform t)
	{
		t.gameObject.SetRendererTransparencyOfChildren(0);

	}

	/// <summary>
	/// Clears the flag set by RestartLevel at the end of that frame.
	/// </summary>
	void LateUpdate()
	{
		if (settingTempCopy)
			settingTempCopy = false;
	}

	/// <summary>
	/// Static helper that wraps the Type-based search and casts the result array to T[].
	/// </summary>
	public static T[] FindObjectsOfType<T>() where T : UnityEngine.Object
	{
		return UnityEngine.Object.FindObjectsOfType(typeof(T)) as T[];
	}

	/// <summary>
	/// Null when nothing has been saved for the current level.
	/// </summary>
	public XMLSaveEntry CurrentSaveEntry
	{
		get
		{
			return SaveAndLoad.GetSaveEntry(CurrentLevelId);
		}
	}


	/// <summary>
	/// 0 when the current level has no save entry.
	/// </summary>
	public int CurrentWinPoints
	{
		get
		{
			XMLSaveEntry entry = CurrentSaveEntry;
			if(entry == null)
				return 0;
			return entry.winPoints;
		}
	}

	public void DisableDebugSettings()
	{
		developerSettings.enabled = false;
		DebugInfo.ForceVisible = false;
	}

	void LoadNecessaryAssets()
	{
	}

	/// <summary>
	/// True only in the first level while no level has been recorded as last played.
	/// </summary>
	public bool InFirstLevelForTheFirstTime
	{
		get
		{
			return InFirstLevel && (SaveAndLoad.LastPlayedLevelId == -1);
		}
	}

	public bool InFirstLevel
	{
		get
		{
			return (CurrentLevelId == currentFirstLevelId);
		}
	}

	/// <summary>
	/// Trail post-processing is switched off here on every start.
	/// </summary>
	void SetTrails()
	{
		usePostProcessingEffectForTrails = false;
		Utility.Log("Using post processing effect: " + usePostProcessingEffectForTrails);
	}

	/// <summary>
	/// Runs once per save file, because the flag is persisted with SaveAndLoad.Save.
	/// </summary>
	void CheckPiracy()
	{
		if (!SaveAndLoad.PiracyChecked)
		{
			// When the genuine check is unavailable, the else branch runs and reports a legit
			// purchase.
			if(Application.genuineCheckAvailable && !Application.genuine)
			{
				Debug.Log("Pirated version.");
				GoogleAnalyticsHandler.InformAboutPiratedVersion();
			}
			else
			{
				Debug.Log("Legit purchase.");
				GoogleAnalyticsHandler.InformAboutLegitPurchase();
			}
			SaveAndLoad.PiracyChecked = true;
			SaveAndLoad.Save();
		}
	}

	void SetUpTVOS()
	{
		isTVOS = true;
	}

	/// <summary>
	/// The steps run in a fixed order: the user id, the level map and the saves must exist before
	/// the starting level is chosen.
	/// </summary>
	void Awake()
	{
		// A disabled component skips all setup.
		if(!enabled)
			return;

		Utility.Log("Starting main script ");

		SetTrails();

		bool userIdExisted = CreateOrGetUserId();

		if (iCloudHandler.instance)
		{
			iCloudHandler.instance.SaveUserId(UserId);
		}
		LoadNecessaryAssets();

		if (loadingScreen)
			loadingScreen.SetActive(true);
		
		deviceInfo = new DeviceInfo();
		Debug.Log(deviceInfo.ToString());

		// Only the first MainScript to wake becomes the singleton.
		if (!instance)
		{
			instance = this;
		}

		kinematicRigidbodies = new List<Rigidbody2D>();

		guiContainer.SetActive(true);
		
		ChangeZoomLevelOnSmallDevices();
		
		if(Branch.gitBranch != GitBranch.Develop)
		{
			DisableDebugSettings();
		}
		if (!FindObjectOfType<MasterAudio>())
		{
			Utility.LogWarning("You do not have a master audio instance. Please add the sound prefab to the scene! Creating one at runtime now...");
			Instantiate(soundPrefab);
		}
		// For example, an orthographic size of 5 on 1920×1080 gives 5 × 1920 / 1080 ≈ 8.89.
		standardOrthographicHeight = mainCam.orthographicSize;
		standardOrthographicWidth = standardOrthographicHeight * Screen.width / Screen.height;

		// The level map is filled before the selection menu is built and before any current id is
		// used.
		FillLevelList();

		LevelSelectionCreator.Instance.CreateLevelSelectionMenu();

		// Unless in VR, saves are loaded, except when developer settings are enabled with
		// deleteSaves set. In that case they are wiped instead.
		if(!player.VrMode) //Cannot use with VR because it then only shows "do you want to quit" message
		{
			if(!developerSettings.enabled || !developerSettings.deleteSaves)
				SaveAndLoad.LoadXML();
			else
				SaveAndLoad.DeleteSaves();
		}
		else
		{
			SaveAndLoad.DeleteSaves();
		}



		CurrentLevelId = currentFirstLevelId;
		CreateScreenBox();

		developerSettings.deleteSaves = false;
		testInEditor = false;
		if (Application.platform == RuntimePlatform.tvOS) SetUpTVOS();
		player.Setup();
		DisableOrEnablePPEffects();

		bool endGame = false;

		// The player starts in the dead state.
		player.Die();

		LevelSelectionCreator.Instance.UpdateLevelSelectionMenu();
		LevelSelectionCreator.Instance.UpdateIconTransparency(0);

		LevelSelectionCreator.Instance.PositionMenu(0);

		SaveAndLoad.UnlockAllSavedLevels();

		renderSettings.LensFlareScript.dependOnGameSpeed = DependOnGameSpeed.Depend;
		renderSettings.LensFlareScript.GeneralIntensityMultiplicator = 1;
		renderSettings.LensFlareScript.Activate(0);

		bool levelUnlock = false;

		// The last-played id only counts if it was stored with the current main build number.
		// Otherwise the game starts from the first level.
		int levelId = SaveAndLoad.LastPlayedLevelId;
		if (!VersionNumber.EqualsMainBuildNumber(SaveAndLoad.LastPlayedLevelIdVersionNumber))
		{
			levelId = -1;
		}

		//load last reached level of the current save entry
		if (!endGame)
		{
			// With no usable last level, play starts at the first level without unlock handling.
			if(levelId == -1)
			{
				levelId = currentFirstLevelId;
			}
			else
			{
				levelUnlock = true;
			}

			CurrentLevelId = levelId;

			// Resumes at the level after the last one played. For example, if the last-played icon
			// lists 6 as its first unlock, the game starts at 6 with the map zoomed out. When that
			// id has no icon, it falls back to the first level.
			if (levelUnlock && LevelSelectionCreator.Instance.levelIcons.ContainsKey(GetNextLevel()))
			{
				CurrentLevelId = GetNextLevel();
			} 
			else 
			{
				Debug.LogWarning("Level id " + GetNextLevel() + " not existing. Starting from the beginning instead");
				levelUnlock = false;
				CurrentLevelId = currentFirstLevelId;
			}
		}

		//Set zoom level
		LevelSelectionCreator.Instance.PositionMenu(0f);

		// Returning players start on the zoomed-out level selection.
		if(levelUnlock)
			LevelSelectionCreator.Instance.ZoomOutToLevelSelectionImmediately();

		// Runs only when no user id existed before this launch.
		if(!userIdExisted)
		{
			GetComponent<FirstStartMeasures>().Run();
		}


		// Starting on a level that is not a tutorial level switches tutorial levels off.
		if (!CurrentLevelIcon.isTutorialLevel)
		{
			LevelSelectionCreator.Instance.InTutorialLevels = false;
			Debug.Log ("Disable tutorial levels!");
		}

		CheckPiracy();

		// On the first launch, the first world scene is preloaded so it is ready when play starts.
		if(!userIdExisted)
		{
			Utility.Log("First time playing: Preload first world!");
			AdditiveLevelLoader.instance.LoadSceneAdditivelyAsync(1);
		}

		// Caps the frame rate at 60 for every control type except mouse.
		if (Player.instance.controlType != Player.Controller.Mouse)
		{
			Application.targetFrameRate = 60;
		}

		Utility.Log("Setting up scene complete");

	}

	/// <summary>
	/// Stays null, and is read again on each access, while the camera has no target texture.
	/// </summary>
	public RenderTexture GameRenderTexture
	{
		get
		{
			if (_gameRenderTexture == null)
			{
				_gameRenderTexture = mainCam.targetTexture;
			}
			return _gameRenderTexture;
		}
	}

	public bool showMenu
	{
		get;
		set;
	}

	/// <summary>
	/// Developer switches. All default to on.
	/// </summary>
	[Serializable]
	public class DeveloperSettings
	{
		public bool enabled = true;
		public bool deleteSaves = true;
		public bool enableDebugMenu = true;

	}

	[Serializable]
	public class Various
	{
		public GameObject touchText;
		public bool helpTextEnabled = true;
		public float timeUntilTouchTextIsShown = 2;
		public float touchTextAppearanceFrequency = 1;
	}

	[Serializable]
	public class RenderSettings
	{
		public GameObject ppQuad;
		public Camera lensFlareCam;
		public bool trail;

		public bool lensFlares;
		public bool showLensFlaresOnGate;
		public bool showLensFlaresOutsideLevel;

		public float lensFlareActivationDuration = 1;

		FlaresAndBloom _lensFlareScript;

		/// <summary>
		/// Fetched from the lens flare camera on first use and fetched again while it is still
		/// missing.
		/// </summary>
		public FlaresAndBloom LensFlareScript
		{
			get
			{
				// Unity's bool conversion also treats a destroyed component as missing here.
				if (!_lensFlareScript && lensFlareCam)
				{
					_lensFlareScript = lensFlareCam.GetComponent<FlaresAndBloom>();
				}
				return _lensFlareScript;
			}
		}
	}

	#region Debug Menu Settings

	/// <summary>
	/// Trails follow renderSettings.trail and are turned off if unsupported. The flare effect is
	/// then forced off, so the post-processing quad ends up active only when trails are on.
	/// </summary>
	void DisableOrEnablePPEffects()
	{
		renderSettings.lensFlareCam.gameObject.SetActive(true);
		PPTrailEffectActivated = renderSettings.trail;

		PPLensFlareEffectActivated = false;
		//false. Due to problems with background scrolling and flashbacks
	}

	public bool InTransition
	{
		get
		{
			return _inTransition;
		}
		set
		{
			_inTransition = value;
		}
	}

	/// <summary>
	/// Finds the level that unlocks the current one by scanning every icon's unlock list. If
	/// several icons list it, whichever the dictionary enumerates first wins; the current id is
	/// returned when none do.
	/// </summary>
	public int GetLastLevel()
	{
		foreach (var levelIcon in LevelSelectionCreator.Instance.levelIcons.Values)
		{
			foreach (var nextLevel in levelIcon.unlockLevels)
			{
				if (nextLevel.levelInstanceId == CurrentLevelId)
				{
					return levelIcon.levelInstanceId;
				}
			}
		}
		return CurrentLevelId;
	}

	/// <summary>
	/// Enables or disables the lens flare camera to match the flag.
	/// </summary>
	public bool PPLensFlareEffectActivated
	{
		get
		{
			return _PPLensFlareEffectActivated;
		}
		set
		{
			_PPLensFlareEffectActivated = value;

			if (renderSettings.lensFlareCam)
			{
				renderSettings.lensFlareCam.enabled = value;	
				
			}

			// The quad stays active while either post-processing effect is on. Turning the flare
			// effect off also clears its output texture.
			if (renderSettings.ppQuad)
				renderSettings.ppQuad.SetActive(value || PPTrailEffectActivated);

			if(!value)
				renderSettings.LensFlareScript.ClearOutputTexture();
		}
	}

	/// <summary>
	/// Forced to false when the lens flare script reports the effect as unsupported, whatever value
	/// was requested.
	/// </summary>
	public bool PPTrailEffectActivated
	{
		get
		{
			return _PPTrailEffectActivated;
		}
		set
		{
			bool finalValue = value;

			// Support is judged by the lens flare script's flag, even for the trail effect.
			if (!renderSettings.LensFlareScript.effectIsSupported)
			{
				finalValue = false;
				Utility.Log("Effect not supported. Do not activate!");
			}

			_PPTrailEffectActivated = finalValue;

			particleCamera.GetComponent<CustomBlurRenderTexture>().enabled = finalValue;
			renderSettings.ppQuad.SetActive(finalValue || PPLensFlareEffectActivated);
		}
	}

	/// <summary>
	/// Both start as true until DisableOrEnablePPEffects sets them in Awake.
	/// </summary>
	bool _PPTrailEffectActivated = true;
	bool _PPLensFlareEffectActivated = true;

	#endregion

	/// <summary>
	/// Half-extents of the camera view, since orthographicSize is half the view height. For
	/// example, size 5 at 16:9 gives (8.89, 5).
	/// </summary>
	public Vector2 CurrentOrthographicSize
	{
		get
		{
			return new Vector2(CurrentOrthographicWidth, CurrentOrthographicHeight);
		}
	}

	/// <summary>
	/// Half-height times aspect, so it follows zoom changes, unlike standardOrthographicWidth.
	/// </summary>
	public float CurrentOrthographicWidth
	{
		get
		{
			return mainCam.orthographicSize * AspectRatio;
		}
	}

	public float CurrentOrthographicHeight
	{
		get
		{
			return mainCam.orthographicSize;
		}
	}

	public float AspectRatio
	{
		get
		{
			return ((float)Screen.width / (float)Screen.height);
		}
	}

	/// <summary>
	/// Rebuilds the level map from every loaded GameObject with LevelAttributes, inactive ones
	/// included.
	/// </summary>
	public void FillLevelList(bool includeInactiveLevels = false)
	{
		if(levels!=null)
			levels.Clear();

		// && binds tighter than ||, so includeInactiveLevels only gates objects tagged
		// LevelInactive. The temporary copy is excluded by name.
		var hiddenProgressions = Resources.FindObjectsOfTypeAll(typeof(GameObject)).Cast<GameObject>().Where(o => o.GetComponent<LevelAttributes>() && o.name != temporaryLevelCopyName && (o.tag == "Level" || o.tag == "LevelInactive" && includeInactiveLevels));

		bool reassignCurrentFirstLevel = false;

		foreach (var hiddenProgression in hiddenProgressions)
		{
			int levelInstanceId = hiddenProgression.GetLevelInstanceId();
			// A duplicate id keeps the first object found and logs a warning for the later one.
			if (!levels.ContainsKey(levelInstanceId))
			{
				levels.Add(levelInstanceId, hiddenProgression);
			}
			else
			{
				Utility.LogWarning("Attempt to add key " + levelInstanceId + " twice, belong to " + hiddenProgression.name + ".");
			}

			// Only applies while the first level is unset. After the first match, later "001"
			// names are ignored.
			if (currentFirstLevelId == -1 && hiddenProgression.name.Contains("001"))
			{
				currentFirstLevelId = levelInstanceId;
				reassignCurrentFirstLevel = true;
			}
		}

		if (!reassignCurrentFirstLevel && currentFirstLevelId == -1)
		{
			Utility.LogError("You need to either set a custom first level or give one level the level number 001");
		}

		// Unlike CheckLevelForSanity, this only logs, and it checks world position and rotation
		// plus scale.
		foreach (var level in levels.Values)
		{
			if (level.transform.position != Vector3.zero)
				Utility.LogError("Level position of " + level.name + " not equal to zero! Fix immediately!");
			if (level.transform.rotation != Quaternion.identity)
				Utility.LogError("Level rotation of " + level.name + " not equal to identity! Fix immediately!");
			if (level.transform.localScale != Vector3.one)
				Utility.LogError("Level scale of " + level.name + " not equal to one! Fix immediately!");

			// Sources are kept inactive so that only RestartLevel's clone is live.
			if (level.activeSelf)
				level.SetActive(false);
		}
	}

	public GameObject ScreenBox
	{
		get
		{
			return screenBox;
		}
	}

	/// <summary>
	/// The box is sized from the camera's half-height and width at the moment it is created.
	/// </summary>
	void CreateScreenBox()
	{
		screenBox = Utility.CreateScreenBox(8, mainCam.orthographicSize, mainCam.GetCameraWidth(), 20, 20);
		if (cameraLockedToPlayer)
			screenBox.AddComponent<LockToPlayer>();
	}

	/// <summary>
	/// -1 means the next level chosen by GetNextLevel.
	/// </summary>
	public void TriggerNextLevel(bool immediately = false)
	{
		if (!immediately)
		{
			StartCoroutine(levelTransition.DoLevelTransition(-1));
		}
		else
		{
			ImmediateLevelTransition(-1);
		}
	}

	/// <summary>
	/// Switches level within one call, without the animated transition.
	/// </summary>
	void ImmediateLevelTransition(int nextLevelId = -1)
	{
		// The icons are made visible while the level and menu are updated, then hidden again after
		// the camera has snapped to the new icon.
		LevelSelectionCreator.Instance.UpdateIconTransparency(1);

		UpdateCurrentLevel(nextLevelId);

		Player.instance.Die();

		LevelSelectionCreator.Instance.UpdateLevelSelectionMenu();
		LevelSelectionCreator.Instance.PositionCamera(CurrentLevelIcon.transform.GetMenuPosition(), true);
		LevelSelectionCreator.Instance.UpdateIconTransparency(0);
	}

	/// <summary>
	/// -1 picks GetNextLevel, which itself returns -1 when the current id has no icon.
	/// </summary>
	public void UpdateCurrentLevel(int nextLevelId = -1)
	{
		if(nextLevelId == -1)
			CurrentLevelId = GetNextLevel();
		else
			CurrentLevelId = nextLevelId;
	}

	/// <summary>
	/// Low quality gets a short flare activation instead of half intensity.
	/// </summary>
	public void SetLensFlareHalfIntensity()
	{
		if (Quality.instance.level != Quality.Level.Low)
			renderSettings.LensFlareScript.GeneralIntensityMultiplicator = FlaresAndBloom.halfIntensity;
		else
			renderSettings.LensFlareScript.Activate(0.5f);
	}

	public void UnlockAllLevelsOfCurrentLevel(bool immediately = false)
	{
		CurrentLevelIcon.SetIconState(IconState.Finished, immediately);
	}

	/// <summary>
	/// Follows the first entry in the current icon's unlock list.
	/// </summary>
	public int GetNextLevel()
	{
		var currentLevelIcon = CurrentLevelIcon;

		if (currentLevelIcon == null)
			return -1;


		// Null or destroyed entries are removed from the icon's list in place before it is read.
		if (currentLevelIcon.unlockLevels != null)
			currentLevelIcon.unlockLevels.RemoveAll(o => o == null);

		if (currentLevelIcon.unlockLevels != null && currentLevelIcon.unlockLevels.Count > 0)
		{
			return currentLevelIcon.unlockLevels[0].levelInstanceId;
		}

		// A level with no unlock entries returns its own id, so "next" repeats it.
		return CurrentLevelId;
	}

	public void TriggerLevel(int levelId, bool immediately = false)
	{
		if (!immediately)
		{
			StartCoroutine(levelTransition.DoLevelTransition(levelId));
		}
		else
		{
			ImmediateLevelTransition(levelId);
		}
	}

	/// <summary>
	/// True only while Time.time is still exactly zero.
	/// </summary>
	public bool IsFirstFrame
	{
		get
		{
			return Time.time == 0;
		}
	}

	/// <summary>
	/// In the map when not in a level and zoomed out at least to zoomLevels[1], which is 0.35 on
	/// small devices.
	/// </summary>
	public bool InMap
	{
		get
		{
			return !InGame && LevelSelectionCreator.Instance.CameraZoomFactor >= LevelSelectionCreator.Instance.zoomLevels[1]; 
		}
	}

	bool _inGame = true;

	/// <summary>
	/// The setter does nothing when the value is unchanged.
	/// </summary>
	public bool InGame
	{
		get
		{
			return _inGame;
		}
		set
		{
			if (value != _inGame)
			{
				_inGame = value;

				// When showLensFlaresOutsideLevel is set, flares follow the game speed at full
				// intensity inside levels and ignore it outside. Both cases use a centred origin
				// without the source-position flare.
				Utility.Trigger(OnInGameStateChanged, value);

				if (renderSettings.showLensFlaresOutsideLevel)
				{

					if (value)
					{
						renderSettings.LensFlareScript.dependOnGameSpeed = DependOnGameSpeed.Depend;
						renderSettings.LensFlareScript.GeneralIntensityMultiplicator = 1;
					}
					else
					{
						renderSettings.LensFlareScript.dependOnGameSpeed = DependOnGameSpeed.None;

					}

					renderSettings.LensFlareScript.SetReverse(1);
					renderSettings.LensFlareScript.SetOrigin(new Vector2(.5f, .5f));
					renderSettings.LensFlareScript.includeLensFlareAtSourcePosition = false;
					if(value)
					renderSettings.LensFlareScript.Activate(0);

				}

				// The mask is shown only in a level that is not running at full normalized speed.
				blackMask.enabled = (GameSpeedNormalized != 1) && value;

			}
		}
	}

	public event BoolCallback OnInGameStateChanged;

	/// <summary>
	/// Fades GameTransparency from 1 to 0 over pauseTimeZoomedIn, then sets the state to Alive and
	/// locks the menu.
	/// </summary>
	public IEnumerator DoFadeOutLevelOnStart()
	{
		float duration = 0;

		while (duration < LevelSelectionCreator.Instance.levelSelection.pauseTimeZoomedIn)
		{
			duration += Time.deltaTime;
			// For example, with a 2 s pause, 0.5 s in the value is 1 − 0.25 = 0.75. It only shows
			// while the state is Winning.
			GameTransparency = 1 - (duration / LevelSelectionCreator.Instance.levelSelection.pauseTimeZoomedIn);
			yield return null;
		}

		GameState = GameState.Alive;
		MenuControllable = false;

	}

	/// <summary>
	/// Entries whose body has already been destroyed are skipped by the Unity null check.
	/// </summary>
	void StopKinematicRigidbodiesFromMoving()
	{
		foreach (var rb in kinematicRigidbodies)
		{
			//possibly destroyed already, for example by an exploding gate
			if (rb)
			{
				rb.velocity = Vector3.zero;
				rb.angularVelocity = 0;
			}
		}
	}

	/// <summary>
	/// Runs the per-frame upkeep of the game clocks and shared materials, plus input handling.
	/// </summary>
	void Update()
	{
		StopKinematicRigidbodiesFromMoving();

		// Both clocks use the speed-scaled frame time, so they stop while paused.
		gameTime += CurrentDeltaTime;
		// Weighted by a tenth of the player's smoothed speed, so this clock only advances while
		// the player moves.
		gameTimeWithSpeed += CurrentDeltaTime * Player.instance.SmoothSpeed.magnitude * 0.1f;

		PurseDot.UpdateSharedMaterial();

		// Scrolls half a texture width per second and wraps with % 1. For example, 0.99 + 0.5 ×
		// 0.04 = 1.01 becomes 0.01.
		connectionLineSharedMaterial.mainTextureOffset = new Vector2((connectionLineSharedMaterial.mainTextureOffset.x + .5f * Time.deltaTime) % 1,0);

		if (Branch.gitBranch == GitBranch.Develop)
		{
			// Develop builds only: holding Ctrl+G saves a screenshot at three times resolution on
			// each frame the keys are held.
			if (Input.GetKey(KeyCode.LeftControl) && Input.GetKey(KeyCode.G))
			{
				Application.CaptureScreenshot(Application.dataPath + "/../build/screenshot" + DateTime.Now.ToString().Replace("/", "-") + ".png", 3);
			}

			// While Ctrl is held, captureFramerate 60 makes each frame advance a fixed 1/60 s.
			// Releasing Ctrl restores real time.
			if (Input.GetKeyDown(KeyCode.LeftControl))
			{
				Utility.Log("preparing for screenshot");
				DebugInfo.ForceVisible = false;
				Time.captureFramerate = 60;
			}
			if (Input.GetKeyUp(KeyCode.LeftControl))
			{
				Utility.Log("finished screenshot");
				Time.captureFramerate = 0;
			}

		}

		// Escape sends the app to the background from the top menu level, or while alive with the
		// home icon still locked.
		if (Input.GetKeyDown(KeyCode.Escape))
		{
			if (HomeIcon.instance && !HomeIcon.instance.Unlocked && Utility.State(GameState.Alive))
			{
				QuitApplication();
			}

			if(LevelSelectionCreator.Instance.InTopLevel)
				QuitApplication();
		}
	}

	/// <summary>
	/// Moves the Android activity to the background instead of ending the process.
	/// </summary>
	void QuitApplication ()
	{
		Debug.Log("Quitting app");

		AndroidJavaObject activity = new AndroidJavaClass("com.unity3d.player.UnityPlayer").GetStatic<AndroidJavaObject>("currentActivity");
		activity.Call<bool>("moveTaskToBack", true);
	}

	/// <summary>
	/// menuControllableCallbacks run only on a real change, with the new value.
	/// </summary>
	public bool MenuControllable
	{
		get
		{
			return _menuControllable;
		}
		set
		{
			if (value != _menuControllable)
			{
				_menuControllable = value;
				foreach (var callee in menuControllableCallbacks)
					callee(value);
			}
		}
	}
	public delegate void MenuCallback(bool value);
	public List<MenuCallback> menuControllableCallbacks = new List<MenuCallback>();

	/// <summary>
	/// Ignored unless the menu is controllable and no transition is running.
	/// </summary>
	public void TouchOnMenuItem(int levelInstanceId, LevelIcon callingLevelIcon)
	{
		if(!MenuControllable || InTransition)
			return;

		renderSettings.LensFlareScript.Activate(renderSettings.lensFlareActivationDuration);

		AudioManager.instance.TriggerSoundEvent(SoundEvents.fingerReleasedEvent, Vector3.zero);

		// A level already in the map starts through Player.Die. Otherwise its world scene is
		// loaded first. In both cases the zoom into the icon starts at once.
		if (levels.ContainsKey(levelInstanceId))
		{
			CurrentLevelId = levelInstanceId;
			Player.instance.Die();
		}
		else
		{
			CurrentLevelId = levelInstanceId;
			StartCoroutine(DoLoadCurrentLevel(levelInstanceId));
		}
		LevelSelectionCreator.Instance.SetCurrentLevelIconToZero();

		StartCoroutine(LevelSelectionCreator.Instance.DoZoomIntoLevel(callingLevelIcon));
	}


	/// <summary>
	/// Loads the level's world scene additively, waits for the loader, then makes the level current
	/// and kills the player.
	/// </summary>
	IEnumerator DoLoadCurrentLevel(int id)
	{
		// A second call while a load is running ends at once with a warning.
		if (loadCoroutineStarted)
		{
			Debug.LogWarning("Already loading new scene. Aborting new additive level loading attempt");
			yield break;
		}

		loadCoroutineStarted = true;
		Utility.Log("Level not loaded. Starting coroutine");
		LoadLevelWithId(id);
		while (AdditiveLevelLoader.instance.yieldsAsyncLoading)
			yield return null;

		// Set again after waiting, so the loaded level is current even if the id changed during
		// the load.
		CurrentLevelId = id;
		Player.instance.Die();

		loadCoroutineStarted = false;
	}

	void SelectHandedness()
	{
	}

	/// <summary>
	/// Unassigned is ignored and leaves the previous handedness in place.
	/// </summary>
	public void SetHandedness(Handedness handedness)
	{
		if (handedness != Handedness.Unassigned)
		{
			this.handedness = handedness;
			// Mirrors the view horizontally by multiplying the projection by scale (−1, 1, 1).
			// Every left-handed call flips it again, so two calls restore the unmirrored view.
			if (handedness == Handedness.LeftHanded)
				mainCam.projectionMatrix = mainCam.projectionMatrix*Matrix4x4.Scale(new Vector3(-1, 1, 1));
		}
	}

	/// <summary>
	/// Throws KeyNotFoundException when the id has no icon.
	/// </summary>
	void MarkLevelAsFinished(int id)
	{
		LevelSelectionCreator.Instance.levelIcons[id].SetIconState(IconState.Finished, true);
	}

	/// <summary>
	/// Developer menu. Buttons sit 25 pixels apart from the top-left offset.
	/// </summary>
	void DrawMenu(int id)
	{
		int initialLeft = 27;
		int initialTop = 20;

		GUI.Label(new Rect(initialLeft, initialTop, 100, 30), "L " + CurrentLevelId);

		// The button or the P key forces five stars, marks the level finished, saves it and jumps
		// to the next level immediately. It is blocked while winning.
		if (GUI.Button(new Rect(initialLeft, initialTop + 25, 200, 20), "Next Level") || Input.GetKeyDown(KeyCode.P))
		{
			if (Utility.State(GameState.Winning) == false)
			{
				WinPoint.forceFiveStars = true;
				MarkLevelAsFinished(CurrentLevelId);
				SaveLevelProgression();
				TriggerNextLevel(true);
			}
		}

		if (GUI.Button(new Rect(initialLeft, initialTop + 50, 200, 20), "Prev Level"))
		{
			if (Utility.State(GameState.Winning) == false)
			{
				// Saves, then goes to the level whose icon unlocks the current one. It is skipped
				// in the first level.
				if (!InFirstLevel)
				{
					SaveLevelProgression();
					TriggerLevel(GetLastLevel(), true);
				}
			}
		}


		if (GUI.Button(new Rect(initialLeft, initialTop + 75, 200, 20), "Restart"))
		{
			ReloadCurrentScene();
		}

		if (GUI.Button(new Rect(initialLeft, initialTop + 100, 200, 20), "Switch Scene"))
		{
			showScenes = !showScenes;
		}

		if (GUI.Button(new Rect(initialLeft, initialTop + 125, 200, 20), "Delete Saves"))
		{
			DeleteSaves();
		}

		// A new player id also wipes saves and reloads the scene.
		if (GUI.Button(new Rect(initialLeft, initialTop + 175, 200, 20), "Reset Player ID"))
		{
			Utility.ResetUserId();
			SaveAndLoad.DeleteSaves();
			ReloadCurrentScene();
		}

		if (GUI.Button(new Rect(initialLeft, initialTop + 200, 200, 20), "Speed +1"))
		{
			standardGameSpeed++;
		}

		if (GUI.Button(new Rect(initialLeft, initialTop + 225, 200, 20), PPLensFlareEffectActivated ? "Bloom ON" : "Bloom OFF"))
		{
			PPLensFlareEffectActivated = !PPLensFlareEffectActivated;
		}

		if (GUI.Button(new Rect(initialLeft, initialTop + 250, 200, 20), DebugInfo.ForceVisible ? "Debug ON" : "Debug OFF"))
		{
			DebugInfo.ForceVisible = !DebugInfo.ForceVisible;
		}

		if (instance.InGame)
		{
			if (GUI.Button(new Rect(initialLeft, initialTop + 275, 200, 20), showTimer ? "Timer ON" : "Timer OFF"))
			{
				showTimer = !showTimer;
			}

			if (GUI.Button(new Rect(initialLeft, initialTop + 300, 200, 20), "invincible: " + Player.instance.playerIsInvincible))
			{
				Player.instance.playerIsInvincible = !Player.instance.playerIsInvincible;
			}

		}
		else
		{
			// Wipes all saves, recreates entries for the first level and for the level nearest the
			// camera, sets the latter's win points to 0, saves and reloads.
			if (GUI.Button(new Rect(initialLeft, initialTop + 150, 200, 20), "De-Unlock"))
			{
				int currentLevelId = LevelSelectionCreator.Instance.GetLevelClosestToCamera(false);

				Debug.Log("De-Unlock " + LevelSelectionCreator.Instance.levelIcons[currentLevelId], LevelSelectionCreator.Instance.levelIcons[currentLevelId]);

				SaveAndLoad.DeleteSaves();
				SaveAndLoad.GetOrCreateSaveEntry(currentFirstLevelId);
				var entry = SaveAndLoad.GetOrCreateSaveEntry(currentLevelId);
				entry.winPoints = 0;
				SaveAndLoad.Save();
				ReloadCurrentScene();
			}

			if (!LevelSelectionCreator.Instance.FullyZoomedOut)
			{
				// The button or the U key makes the icon nearest the camera current and marks it
				// finished.
				if (GUI.Button(new Rect(initialLeft, initialTop + 275, 200, 20), "Unlock!") || Input.GetKeyDown(KeyCode.U))
				{
					CurrentLevelId = LevelSelectionCreator.Instance.GetLevelClosestToCamera(true);
					instance.UnlockAllLevelsOfCurrentLevel();
				}
			}

			if (GUI.Button(new Rect(initialLeft, initialTop + 300, 200, 20), "Unlock all achievements"))
			{
				GameCenter.instance.UnlockAllAchievements();
			}
		}

		if(!LevelSelectionCreator.Instance.FullyZoomedOut)
		if(GUI.Button (new Rect(initialLeft, initialTop+ 325, 200,20), "Unlock ALL!"))
		{
			instance.UnlockAllLevels();
		}

		if (GUI.Button(new Rect(initialLeft, initialTop + 350, 200, 20), "Send log"))
		{
			LogSaver.instance.SendLog();
		}

		if (GUI.Button(new Rect(initialLeft, initialTop + 375, 200, 20), "Test Options"))
		{
			menuType = MenuType.TestOptions;
		}
	}

	void ReloadCurrentScene()
	{
		SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);
	}

	/// <summary>
	/// Unlike ReloadCurrentScene, this always loads build index 0.
	/// </summary>
	public void DeleteSaves()
	{
		SaveAndLoad.DeleteSaves();
		GameCenter.instance.ResetAllAchievements();
		SceneManager.LoadScene(0);
	}

	void DrawTestOptions(int id)
	{
		int initialLeft = 27;
		int initialTop = 20;

		GUI.Label(new Rect(initialLeft, initialTop, 100, 30), "L " + CurrentLevelId);

		if (GUI.Button(new Rect(initialLeft, initialTop + 25, 200, 20), "Quality: " + Quality.instance.level))
		{
			// Cycles the quality level 0 → 1 → 2 → 0.
			Quality.instance.level = (Quality.Level)(((int)Quality.instance.level + 1) % 3);
		}

		if (GUI.Button(new Rect(initialLeft, initialTop + 75, 200, 20), "Produce error"))
		{
			//every bug does not lead to error in editor but ios compilation
			GameObject useless = null;
			useless.SetActive(false);
		}

		if (GUI.Button(new Rect(initialLeft, initialTop + 100, 200, 20), "Save levels wrongly"))
		{
			iCloudHandler.instance.SaveLevel(SaveAndLoad.levelPath, true);
		}
		
		// Creates a save entry for every icon and raises any negative win points to 0 before
		// saving.
		if (GUI.Button(new Rect(initialLeft, initialTop + 125, 200, 20), "Save all levels"))
		{

			foreach (var level in LevelSelectionCreator.Instance.levelIcons.Values)
			{
				var entry = SaveAndLoad.GetOrCreateSaveEntry(level.levelInstanceId);
				entry.winPoints = Mathf.Max(0, entry.winPoints);
			}
			SaveAndLoad.Save();
		}

		if (GUI.Button(new Rect(initialLeft, initialTop + 150, 200, 20), "Video Mode: " + videoMode))
		{
			videoMode = !videoMode;
		}

		// Shows the hand fully opaque and starts a one-second fade after five seconds.
		if (GUI.Button(new Rect(initialLeft, initialTop + 175, 200, 20), "Fingers"))
		{
			hand.SetActive(true);
			hand.GetComponent<SpriteRenderer>().SetTransparency(1);
			StartCoroutine(Utility.DoInSeconds(5f, delegate { StartCoroutine(hand.GetComponent<SpriteRenderer>().DoFadeOut(1)); }));
		}

		// Cycles the star option through 0 to 4.
		if (GUI.Button(new Rect(initialLeft, initialTop + 200, 200, 20), "stars: " + (WinPoint.WinPointOptions)WinPoint.useNewStars))
		{
			WinPoint.useNewStars = (WinPoint.useNewStars + 1) % 5;
		}
		if (GUI.Button(new Rect(initialLeft, initialTop + 225, 200, 20), "dot em behaviour: " + Gate.dotEmissionBehaviour.type))
		{
			Gate.dotEmissionBehaviour.type = (Gate.DotEmissionBehaviour.Type)(((int)Gate.dotEmissionBehaviour.type + 1) % 3);
		}

		var touchController = Player.instance.GetComponent<PlayerTouchController>();
		if (touchController)
		{
			// Cycles off → on at the current multiplier → 1.5 → 2 → 4 → 8 → multiplier 1 and off.
			// Any multiplier outside these values leaves the setting unchanged.
			if (GUI.Button(new Rect(initialLeft, initialTop + 250, 200, 20), "allow offset: " + (touchController.allowOffsetTouch ? touchController.speedMultiplicator : 0)))
			{
				if (!touchController.allowOffsetTouch)
					touchController.allowOffsetTouch = true;
				else if (touchController.speedMultiplicator == 1)
				{
					touchController.speedMultiplicator = 1.5f;
				}
				else if (touchController.speedMultiplicator == 1.5f)
				{
					touchController.speedMultiplicator = 2;
				}
				else if (touchController.speedMultiplicator == 2)
				{
					touchController.speedMultiplicator = 4;
				}
				else if (touchController.speedMultiplicator == 4)
				{
					touchController.speedMultiplicator = 8;
				}
				else if (touchController.speedMultiplicator == 8)
				{
					touchController.speedMultiplicator = 1;
					touchController.allowOffsetTouch = !(touchController.allowOffsetTouch);
				}
			}
		}
		else 
		{
			var mouseController = Player.instance.GetComponent<PlayerMouseController>();
			if (mouseController)
			{
				
					// Same cycle for mouse control, but it wraps back to 1 and off after 4.
					if (GUI.Button(new Rect(initialLeft, initialTop + 250, 200, 20), "allow offset: " + (mouseController.allowOffsetTouch ? mouseController.speedMultiplicator : 0)))
					{
						if (!mouseController.allowOffsetTouch)
							mouseController.allowOffsetTouch = true;
						else if (mouseController.speedMultiplicator == 1)
						{
							mouseController.speedMultiplicator = 1.5f;
						}
						else if (mouseController.speedMultiplicator == 1.5f)
						{
							mouseController.speedMultiplicator = 2;
						}
						else if (mouseController.speedMultiplicator == 2)
						{
							mouseController.speedMultiplicator = 4;
						}
						else if (mouseController.speedMultiplicator == 4)
						{
							mouseController.speedMultiplicator = 1;
							mouseController.allowOffsetTouch = !(mouseController.allowOffsetTouch);
						}
					}
				
			}
		}
		if (GUI.Button(new Rect(initialLeft, initialTop + 275, 200, 20), "test sound"))
		{
			AudioManager.instance.PlaySound3D(SoundEvents.collectDot, transform.position);
			AudioSource.PlayClipAtPoint(soundTest, new Vector3(0, 0, -13));
		}

		// Toggles both icon colour flags together, though the label shows only the pulsate flag.
		if (GUI.Button(new Rect(initialLeft, initialTop + 325, 200, 20), "li color pulsate: " + LevelIcon.colorsPulsate))
		{
			LevelIcon.colorsDependOnAchievedWinPoints = !LevelIcon.colorsDependOnAchievedWinPoints;
			LevelIcon.colorsPulsate = !LevelIcon.colorsPulsate;
		}

		if (GUI.Button(new Rect(initialLeft, initialTop + 350, 200, 20), "auto-select: " + (LevelSelectionCreator.Instance.levelIcons.ContainsKey(816) ? LevelSelectionCreator.Instance.levelIcons[816].autoSelect.ToString() : "")) && LevelSelectionCreator.Instance.levelIcons.ContainsKey(816))
		{
			LevelSelectionCreator.Instance.levelIcons[816].autoSelect = !LevelSelectionCreator.Instance.levelIcons[816].autoSelect;
		}
		// Read by UpdateCurrentTransparency to decide whether the level stays visible under the
		// pause mask.
		if (GUI.Button(new Rect(initialLeft, initialTop + 375, 200, 20), "show level on pause: " + showUnitsOnPause))
		{
			showUnitsOnPause = !showUnitsOnPause;
		}

		if (GUI.Button(new Rect(initialLeft, initialTop + 400, 200, 20), "Mail sending: " + LogSaver.sendingMailEnabled))
		{
			LogSaver.sendingMailEnabled = !LogSaver.sendingMailEnabled;
		}

		if (GUI.Button(new Rect(initialLeft, initialTop + 425, 200, 20), "Back"))
		{
			menuType = MenuType.Main;
		}
	}
}
