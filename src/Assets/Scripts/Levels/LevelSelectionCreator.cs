/*
 * Builds and drives a level-selection menu that the camera zooms out to from gameplay. Level icons
 * come either from a sorted grid laid out by SquareSort or from pre-placed map objects tagged
 * MapLevel, and are registered in levelIcons by level instance id. A single zoom factor, 0 in game
 * and 1 at the full overview, sets the main camera's orthographic size. SetCameraZoom applies it
 * and derives game, player, icon and menu visibility from it, while DoZoom animates it and a
 * counter lets the newest zoom cancel older ones. Camera positions are kept relative to the menu
 * root and clamped to a playable area, which is the bounding box of unlocked icons plus a
 * screen-sized margin. isMoving and IsZooming together gate MenuControllable, so only the later of
 * a running move and a running zoom hands control back.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class LevelSelectionCreator : MonoBehaviour
{
    /// <summary>
    /// Lazily fetched from the GameObject holding MainScript and cached; stays null while
    /// MainScript.instance is missing, and is looked up again on the next access.
    /// </summary>
    public static LevelSelectionCreator Instance
    {
        get
        {
            if (_instance == null && MainScript.instance)
            {
                _instance = MainScript.instance.GetComponent<LevelSelectionCreator>();
            }
            return _instance;
        }
    }

    /// <summary>
    /// True when fully zoomed out, or when the home icon forbids full zoom-out and the main script
    /// reports being on the map, so the map then counts as the top level.
    /// </summary>
    public bool InTopLevel
    {
        get { return FullyZoomedOut || (HomeIcon.instance && !HomeIcon.instance.allowFullZoomOut && MainScript.instance.InMap); }
    }
    /// <summary>
    /// Both values shape the margin in PlayableArea: allowedOffset scaled by 0.75, and horizontally
    /// also by the aspect ratio. That gives 142.5 units vertically and about 253 horizontally at
    /// 16:9.
    /// </summary>
    private const float screenLimitationMultiplicator = 0.75f;
    private const float allowedOffset = 190;
    private const float fadeOutLevelIconObjectsDuration = 0.7f;
    /// <summary>
    /// Length in seconds of each of the two alpha fades, which run one after the other, in
    /// FadeOutPurseDotsQuickly.
    /// </summary>
    private const float purseDotFadeOutDuration = 0.3f;
    /// <summary>
    /// Pinch-zoom threshold on the zoom factor: below it the pinch sets the zoom directly, at or
    /// above it one animated step out starts instead.
    /// </summary>
    private const float maxPinchBeforeFullZoomOut = 0.5f;
    private const float selectorSize = 75;
    private const float speedDamping = 0.75f;
    private const float movementSpeed = 12f;
    private const float tvosMapDragMultiplier = 0.5f;
    private static LevelSelectionCreator _instance;
    public Sprite screenshot;
    public bool useScreenshot;
    public WinPointSettings winPointSettings = new WinPointSettings();
    public LevelSelection levelSelection = new LevelSelection();
    /// <summary>
    /// Prefab and tuning values for win points, exposed in the Inspector through Serializable.
    /// </summary>
    [Serializable]
    public class WinPointSettings
    {

        public GameObject prefab;
        public GameObject outline;
        public float offset = 0.5f;
        public float scale = 0.2f;
        public float rotationFactor = 15f;
    }
    /// <summary>
    /// Inspector settings for icon prefabs, grid layout and zoom timing; zoomOutFactor is hidden
    /// because it is recomputed at runtime from the grid or map size.
    /// </summary>
    [Serializable]
    public class LevelSelection
    {
        public GameObject levelIcon;
        public GameObject levelIconFinished;
        public GameObject levelIconUnfinished;
        public GameObject levelIconFinishedGold;
        public GameObject levelIconUnfinishedGold;
        /// <summary>
        /// Target that PositionMenu lerps the menu toward as its factor goes to 1.
        /// </summary>
        public Vector2 menuCameraPosition;
        public bool showMenuOnStart;
        public int numberOfColumns = 5;
        /// <summary>
        /// Clamped to 0..1 in OnValidate and copied to the SquareSort grid.
        /// </summary>
        public float leftOffset;
        public float levelIconContainerSize = 10f;
        public float zoomOutDuration = 0.5f;
        public float pauseTimeZoomedIn = 2f;
        public float zoomInDuration = 0.5f;
        public bool fixedZoomDuration;
        /// <summary>
        /// Lower bound for zoomOutFactor when UpdateMapDimensions derives it from the map bounds.
        /// </summary>
        public float minZoomOutFactor = 30f;
        [HideInInspector]
        public float zoomOutFactor = 4f;
        public float standardItemSize = 5f;
        /// <summary>
        /// Easing applied to the normalized progress of camera moves and zooms.
        /// </summary>
        public AnimationCurve zoomCurve;
        public bool showLevelIconOfUnfinishedLevel;
    }
    /// <summary>
    /// Extra points added on top of the icon sum in UpdateTotalNumberOfWinPoints.
    /// </summary>
    private int debugWinPoints;

    /// <summary>
    /// Keyed by each icon's levelInstanceId; CreateLevelIcon keeps the first icon for an id and
    /// logs an error for any later one.
    /// </summary>
    public Dictionary<int, LevelIcon> levelIcons = new Dictionary<int, LevelIcon>();
    [HideInInspector]
    public List<LevelIcon> unfinishedLevelIcons = new List<LevelIcon>();
    /// <summary>
    /// Bounds of unlocked icons in menu-local space as (minX, minY, maxX, maxY). All four at -1000
    /// marks "no icon seen yet", and the value stays so when every icon is locked.
    /// </summary>
    private Vector4 mapArea = new Vector4(-1000, -1000, -1000, -1000);
    /// <summary>
    /// Same layout as mapArea, used as the camera's full-zoom-out area. UpdateMapDimensions copies
    /// mapArea here unless alwaysZoomOutFully is set, in which case the Inspector value is kept.
    /// </summary>
    public Vector4 cameraMapArea = Vector3.zero;
    /// <summary>
    /// Incremented by each DoZoom. A running zoom exits once the counter no longer matches the id
    /// it took, so the newest zoom wins.
    /// </summary>
    private int activeCoroutine = -1;
    /// <summary>
    /// Zoom factor saved on zooming into a level; -1 until then.
    /// </summary>
    private float lastMapCameraZoom = -1f;
    /// <summary>
    /// Grid layout component, present only with the standard menu; several methods do nothing while
    /// it is null.
    /// </summary>
    private SquareSort sqs;

    public event Callback OnZoomingOutFully;
    public event Callback OnZoomingOutFullyFinished;
    public event Callback OnZoomingBackIn;
    [Serializable]
    public class FullZoomOutSettings
    {
        /// <summary>
        /// When set, UpdateMapDimensions leaves cameraMapArea untouched.
        /// </summary>
        public bool alwaysZoomOutFully;
    }
    public MenuType menuType;

    /// <summary>
    /// Defaults to true, and while it is true InputLocked is always true, so pinch and drag stay
    /// off.
    /// </summary>
    public bool InTutorialLevels = true;

    public GameObject map;
    /// <summary>
    /// True while a MoveCamera animation runs; DoZoom checks it before giving control back.
    /// </summary>
    public bool isMoving;

    GameObject virtualCamera;
    public FullZoomOutSettings fullZoomOutSettings;

    GameObject mapBorderBox;

    public Material connectionLineMaterial;
    /// <summary>
    /// 0 in game, 1 at the full overview; SetCameraZoom turns it into an orthographic size.
    /// </summary>
    private float _zoomFactor;
    public bool disableMenuExternally = false;
	AudioSource startPauseSound;
	Vector3 lastMapCameraPosition;
	public AnimationCurve zoomMusicFadeCurve;
	/// <summary>
	/// Zoom factors indexed by ZoomLevels. Index 1 is the lowest map zoom and bounds pinch zoom and
	/// player fading; UpdateMapDimensions rescales all entries but the last.
	/// </summary>
	public List<float> zoomLevels;
	private ZoomLevels _currentZoomLevel;
	MapDrag dragHandler;
	/// <summary>
	/// Scroll value of the drag handler at the previous frame, so only the change is applied.
	/// </summary>
	private Vector2 lastScrollPosition;
	public static bool showSelectorOnVirtualCamera = true;
    GameObject virtualCameraSphere;

    static bool _useVirtualCameraOnTVOS = true;

    static public bool virtualCameraJumpsToClosestLevel = true;
    static public bool jumpToClosestLevelOnRelease = true;

    /// <summary>
    /// Resets the connection line material to opaque, since UpdateIconTransparency writes its
    /// alpha. OnDestroy removes the finger-release subscription so the static event does not keep
    /// this component.
    /// </summary>
    void Awake()
    {
        var col = connectionLineMaterial.color;
        col.a = 1;
        connectionLineMaterial.color = col;

        TouchInputHandler.OnFingerReleased += OnFingerReleased;
    }

    /// <summary>
    /// Creates an empty object parented to the menu, starting at the main camera position, so it
    /// moves with the menu; menu must already exist.
    /// </summary>
    void CreateVirtualCamera()
    {
        virtualCamera = new GameObject("Virtual Camera");
        virtualCamera.transform.parent = menu.transform;
        virtualCamera.transform.position = MainScript.instance.mainCam.transform.position;

        UpdateVirtualCameraSpherePosition();

        PositionVirtualCameraSphereAtVirtualCameraPosition();
    }

    /// <summary>
    /// Editor hook that keeps leftOffset inside 0..1 whenever values change in the Inspector.
    /// </summary>
    void OnValidate()
    {
        levelSelection.leftOffset = Mathf.Clamp(levelSelection.leftOffset, 0, 1);
    }

    /// <summary>
    /// Exact comparison with 1; DoZoom ends by setting its target exactly, so a zoom to 1 satisfies
    /// it.
    /// </summary>
    public bool FullyZoomedOut
    {
        get { return CameraZoomFactor == 1; }
    }

    /// <summary>
    /// Recomputes the total from scratch as the sum of every icon's AchievedWinPoints plus
    /// debugWinPoints, and returns the change, which is negative if points were lost. Example: old
    /// total 10, icons now sum to 12 and there is 1 debug point, so the total becomes 13 and 3 is
    /// returned.
    /// </summary>
    public int UpdateTotalNumberOfWinPoints(LevelIcon updatingLi)
    {
        var oldVal = TotalNumberOfWinPoints;

        int newVal = 0;
        foreach (LevelIcon icon in levelIcons.Values)
        {
            newVal += icon.AchievedWinPoints;
        }
        newVal += debugWinPoints;
        TotalNumberOfWinPoints = newVal;

        var increase = newVal - oldVal;

        return increase;
    }

    /// <summary>
    /// Adds debug points, then refreshes the total through the shared instance.
    /// </summary>
    public void AddDebugWinPoints(int count)
    {
        debugWinPoints += count;

        Instance.UpdateTotalNumberOfWinPoints(levelIcons.FirstOrDefault().Value);
    }

    public int GetLevelClosestToCamera(bool ignoreFinishedLevels = true)
    {
        return GetLevelClosestToPos(MainScript.instance.mainCam.transform.position, ignoreFinishedLevels);
    }

    public int GetLevelClosestToVirtualCamera(bool ignoreFinishedLevels = true)
    {
        return GetLevelClosestToPos(virtualCamera.transform.position, ignoreFinishedLevels);
    }

    /// <summary>
    /// Linear scan over all icons by world distance. Locked icons never count, and finished ones
    /// count only when ignoreFinishedLevels is false; returns -1 if no icon qualifies. Example: a
    /// finished icon at distance 2 and an unlocked one at 5 return the second id by default, the
    /// first with false.
    /// </summary>
    public int GetLevelClosestToPos(Vector3 pos, bool ignoreFinishedLevels = true)
    {
        float minMagnitude = float.MaxValue;
        int levelId = -1;
        foreach (LevelIcon icon in levelIcons.Values)
        {
            float mag = (icon.transform.position - pos).magnitude;
            if (mag < minMagnitude)
            {
                if (icon.iconState != IconState.Locked)
                {
                    if (!ignoreFinishedLevels || icon.iconState != IconState.Finished)
                    {
                        minMagnitude = mag;
                        levelId = icon.levelInstanceId;
                    }
                }
            }
        }
        return levelId;
    }

    public int TotalNumberOfWinPoints { get; private set; }
    public GameObject menu { get; private set; }

    /// <summary>
    /// Builds the menu root at the origin and fills it either as a grid (standard type, or map type
    /// without a map object) or from the map. It then sets the zoom-out factor and the playable
    /// bounds, and subscribes to icon state changes so the bounds follow unlocks.
    /// </summary>
    public void CreateLevelSelectionMenu()
    {
        menu = new GameObject("Menu");
        menu.transform.position = Vector3.zero;

        // Only warns; the next branch then falls back to the grid.
        if (menuType == MenuType.Map && !map)
        {
            Utility.LogWarning("The menu type is set to map, but no map object is defined. Switching back to standard menu");
        }

        if (menuType == MenuType.Standard || !map)
        {
            CreateSquareMenu();
            // The map object is hidden so it does not show behind the grid.
            if (map)
            {
                map.SetActive(false);
            }
        }
        else if (menuType == MenuType.Map)
        {
            if (!map)
            {
                map = GameObject.Find("Map");
            }
            if (!map)
            {
                Utility.LogError("You need to assign the map game object to the level selection menu!");
            }

            AdaptMap();
        }

        if (MainScript.instance.menuBackgroundPrefab)
        {
            // The background is instantiated at root level, not under the menu.
            GameObject bg = Instantiate(MainScript.instance.menuBackgroundPrefab);
        }

        // Has effect only with the grid.
        UpdateCameraZoomFactor();

        LevelIcon.OnIconStateUpdated += UpdateMapDimensionsCallback;
        // Initial call so mapArea is valid before any icon state changes.
        UpdateMapDimensionsCallback();
    }

    /// <summary>
    /// Moves the map under the menu at its origin and registers every object tagged MapLevel that
    /// has a LevelIcon. The existing icon is passed in, so nothing is instantiated and the icon
    /// keeps its own unlock list. FindObjectsOfTypeAll also returns inactive objects and prefab
    /// assets, which is why the icon prefab is filtered out.
    /// </summary>
    void AdaptMap()
    {
        map.transform.parent = menu.transform;
        map.transform.localPosition = Vector3.zero;

        List<GameObject> mapLevels = Resources.FindObjectsOfTypeAll(typeof(GameObject)).Cast<GameObject>()
            .Where(o => o.tag == "MapLevel" && o != levelSelection.levelIcon).ToList();
        foreach (GameObject mapLevel in mapLevels)
        {
            LevelIcon li = mapLevel.GetComponent<LevelIcon>();
            if (li != null)
            {
                CreateLevelIcon(li.referencedLevel, li.unlockLevels, li);
            }
        }
    }

    /// <summary>
    /// Walks the levels from the highest key down, so each icon's unlock list holds the icon of the
    /// next higher key. Example: keys 1,2,3 give icon3 with no unlocks, icon2 unlocking icon3 and
    /// icon1 unlocking icon2. Only the lowest key starts Unlocked, and ListUpdated lays out the
    /// grid once all icons are added.
    /// </summary>
    void CreateSquareMenu()
    {
        GameObject sqsObj = new GameObject("Sqs");
        sqsObj.transform.parent = menu.transform;
        sqsObj.transform.localPosition = Vector3.zero;
        sqs = sqsObj.AddComponent<SquareSort>();
        ApplySquareSortSettings(sqs);

        LevelIcon previousIcon = null;
        for (int i = MainScript.instance.levels.Count - 1; i >= 0; i--)
        {
            // Sorts again on each pass to pick the i-th level by ascending key.
            GameObject level = MainScript.instance.levels.OrderBy(l => l.Key).ElementAt(i).Value;
            List<LevelIcon> unlockedLevels = new List<LevelIcon>();
            if (previousIcon)
            {
                unlockedLevels.Add(previousIcon);
            }
            LevelIcon icon = CreateLevelIcon(level, unlockedLevels);
            if (i == 0)
            {
                icon.SetIconState(IconState.Unlocked, false);
            }
            sqs.AddObject(icon.gameObject, true);
            previousIcon = icon;
        }
        sqs.ListUpdated();
    }

    /// <summary>
    /// With no existing icon, instantiates the prefab under the menu, binds it to the level,
    /// computes its id and appends unlockedLevels; with an existing icon, unlockedLevels is
    /// ignored. On a duplicate id the first registration stays and an error names both icons, but
    /// the new icon is still returned.
    /// </summary>
    public LevelIcon CreateLevelIcon(GameObject referencedLevel, List<LevelIcon> unlockedLevels, LevelIcon levelIcon = null)
    {
        GameObject iconObj = null;
        if (!levelIcon)
        {
            iconObj = Instantiate(levelSelection.levelIcon);
            iconObj.transform.parent = menu.transform;
            levelIcon = iconObj.GetComponent<LevelIcon>();
            levelIcon.referencedLevel = referencedLevel;
            levelIcon.UpdateLevelInstanceId();
            levelIcon.unlockLevels.AddRange(unlockedLevels);
        }
        else
        {
            iconObj = levelIcon.gameObject;
        }

        int id = iconObj.GetComponent<LevelIcon>().levelInstanceId;
        string existingName = string.Empty;
        if (levelIcons.ContainsKey(id))
        {
            foreach (KeyValuePair<int, LevelIcon> pair in levelIcons)
            {
                if (pair.Key == id)
                {
                    existingName = pair.Value.name;
                }
            }
            Utility.LogError("Key of " + levelIcon.name + " existing, generated by " + existingName + ": " + id + ". There are probably two level icons referencing the same level. Fix immediately!");
        }
        else
        {
            levelIcons.Add(id, levelIcon);
        }
        return levelIcon;
    }

    /// <summary>
    /// Animates from the current menu-relative camera position.
    /// </summary>
    public void MoveCamera(Vector3 end, float duration)
    {
        MoveCamera(CurrentCameraPosition, end, duration);
    }

    /// <summary>
    /// Blocks menu input and sets isMoving, then eases progress through zoomCurve and positions the
    /// camera relative to the menu. On finish, input returns only if no zoom is running, matching
    /// the check at the end of DoZoom.
    /// </summary>
    public void MoveCamera(Vector3 start, Vector3 end, float duration)
    {
        MainScript.instance.MenuControllable = false;
        isMoving = true;

        StartCoroutine(Utility.ProgressOverTime(delegate (float progress)
        {
            progress = levelSelection.zoomCurve.Evaluate(progress);
            PositionCamera(start, end, progress, false);
        }, duration, 0, delegate
        {
            if (IsZooming == Zooming.None)
            {
                MainScript.instance.MenuControllable = true;
            }
            isMoving = false;
        }, 100f));
    }

    /// <summary>
    /// Clamps to the playable area and sets the position in menu-local space; the clamp works on x
    /// and y only, so z becomes 0.
    /// </summary>
    public void PositionVirtualCamera(Vector3 pos)
    {
        pos = InPlayableArea(pos);
        virtualCamera.transform.localPosition = pos;
    }

    Vector3 CurrentVirtualCameraPosition { get { return virtualCamera.transform.localPosition; } }

    /// <summary>
    /// Clamps, then jumps straight to the point (progress 1 from the origin).
    /// </summary>
    public void PositionCameraInsidePlayableArea(Vector3 pos, bool normalizeToZero = true)
    {
        pos = InPlayableArea(pos);
        PositionCamera(Vector3.zero, pos, 1f, normalizeToZero);
    }

    // normalizeToZero --> moves menu such that menu has (0,0) position.
    public void PositionCamera(Vector3 pos, bool normalizeToZero = true)
    {
        PositionCamera(Vector3.zero, pos, 1f, normalizeToZero);
    }

    /// <summary>
    /// Interpolates in 2D between menu-relative points. With normalizeToZero the menu shifts so
    /// that point lands at the world origin and the camera sits at the origin. Otherwise the camera
    /// moves onto the point by adding the menu's position and keeps its own z; example: menu at
    /// (10,0) and point (2,3) put the camera at (12,3).
    /// </summary>
    public void PositionCamera(Vector3 start, Vector3 end, float progress, bool normalizeToZero = true)
    {
        Vector3 diff = Vector2.Lerp(start, end, progress);
        if (normalizeToZero)
        {
            menu.transform.position = -diff;
            Vector3 camPos = MainScript.instance.mainCam.transform.position;
            MainScript.instance.mainCam.transform.position = new Vector3(0, 0, camPos.z);
        }
        else
        {
            Vector3 target = diff + menu.transform.position;
            Vector3 camPos = MainScript.instance.mainCam.transform.position;
            MainScript.instance.mainCam.transform.position = new Vector3(target.x, target.y, camPos.z);
        }
        
        // The level object follows the zoom start when zooming out and the end otherwise,
        // converted to world space through the menu transform; it is assigned only when it
        // actually moved.
        Vector3 relevantPosition = IsZooming == Zooming.Out ? start : end;
        Vector2 transformedRelevantPoint = menu.transform.TransformPoint(relevantPosition);
        
        if(transformedRelevantPoint != (Vector2)MainScript.instance.CurrentLevelObject.transform.position)
        {
            MainScript.instance.CurrentLevelObject.transform.position = transformedRelevantPoint;
        }
    }

    public void UpdateMapDimensionsCallback()
    {
        UpdateMapDimensions();
    }

    /// <summary>
    /// Rebuilds mapArea as the bounding box of all non-locked icons in menu-local space.
    /// zoomOutFactor then becomes the largest of minZoomOutFactor, camera area height / 30 and
    /// width / (30 × aspect ratio). Example: minimum 30, area 1500 high and 3000 wide, aspect 1.5:
    /// max(30, 50, 66.7) = 66.7.
    /// </summary>
    public void UpdateMapDimensions()
    {
        mapArea = new Vector4(-1000, -1000, -1000, -1000);
        List<Transform> transforms = new List<Transform>();
        foreach (LevelIcon icon in levelIcons.Values.Where(l => l != null && l.iconState != IconState.Locked).ToList())
        {
            transforms.Add(icon.transform);
        }
        foreach (Transform t in transforms)
        {
            Vector3 relPos = menu.transform.InverseTransformPoint(t.position);
            // The first icon sets the box; later ones only widen it.
            if (mapArea == new Vector4(-1000, -1000, -1000, -1000))
            {
                mapArea = new Vector4(relPos.x, relPos.y, relPos.x, relPos.y);
            }
            else
            {
                mapArea = new Vector4(Mathf.Min(mapArea.x, relPos.x),
                Mathf.Min(mapArea.y, relPos.y),
                Mathf.Max(mapArea.z, relPos.x),
                Mathf.Max(mapArea.w, relPos.y));
            }
        }

        if (!fullZoomOutSettings.alwaysZoomOutFully)
        {
            cameraMapArea = mapArea;
        }

        float oldZoomFctr = levelSelection.zoomOutFactor;
        levelSelection.zoomOutFactor = Mathf.Max(
            levelSelection.minZoomOutFactor,
            CamPlayableAreaSize.y / 30, CamPlayableAreaSize.x / (30 * MainScript.instance.AspectRatio));

        // Zoom levels except the last, and the current factor, are divided by new over old; going
        // from 4 to 40 gives a scale of 10 and turns 0.5 into 0.05. A scaled level still at or
        // above 1 is logged as an error.
        float scaleFactor = levelSelection.zoomOutFactor / oldZoomFctr;
        for (int i = 0; i < zoomLevels.Count - 1; i++)
        {
            zoomLevels[i] /= scaleFactor;
            if (zoomLevels[i] >= 1)
            {
                Utility.LogError("Zoom level too big!");
            }
        }

        CameraZoomFactor /= scaleFactor;
    }

    /// <summary>
    /// Scene view aid: draws cameraMapArea as stored, and the playable area moved into world space
    /// through the menu. The second box needs MainScript for the aspect ratio, hence the early
    /// return.
    /// </summary>
    void OnDrawGizmos()
    {
        Vector2 cent = new Vector2((cameraMapArea.z + cameraMapArea.x), (cameraMapArea.w + cameraMapArea.y)) * 0.5f;
        Vector2 size = new Vector3(cameraMapArea.z - cameraMapArea.x, cameraMapArea.w - cameraMapArea.y, 1);
        Gizmos.DrawWireCube(cent, size);
        if (!MainScript.instance) return;

        Vector2 cent2 = (PlayableAreaTopLeft + PlayableAreaBottomRight) * 0.5f;
        Vector2 size2 = (PlayableAreaBottomRight - PlayableAreaTopLeft);
        if (menu)
        {
            cent2 = menu.transform.TransformPoint(cent2);
        }
        Gizmos.DrawWireCube(cent2, size2);
    }

    private Vector2 PlayableAreaSize { get { return PlayableAreaBottomRight - PlayableAreaTopLeft; } }
    public Vector2 PlayableAreaCenter
    {
        get
        {
            return (PlayableAreaBottomRight + PlayableAreaTopLeft) * 0.5f;
        }
    }
    public Vector2 CamPlayableAreaCenter { get { return (CamPlayableAreaBottomRight + CamPlayableAreaTopLeft) * 0.5f; } }
    private Vector2 CamPlayableAreaSize { get { return CamPlayableAreaBottomRight - CamPlayableAreaTopLeft; } }

    /// <summary>
    /// Clamps each axis separately to PlayableArea.
    /// </summary>
    public Vector2 InPlayableArea(Vector2 pos)
    {
        var area = PlayableArea;

        return new Vector2(Mathf.Clamp(pos.x, area.x, area.z), Mathf.Clamp(pos.y, area.y, area.w));
    }

    /// <summary>
    /// mapArea widened on every side by the margin; when every icon is locked, the sentinel -1000
    /// box is widened instead.
    /// </summary>
    public Vector4 PlayableArea
    {
        get
        {
            Vector2 offset = new Vector2(
                allowedOffset * MainScript.instance.AspectRatio,
                allowedOffset) * screenLimitationMultiplicator;
            Vector2 mapTopLeft = new Vector2(mapArea.x, mapArea.y);
            Vector2 mapBottomRight = new Vector2(mapArea.z, mapArea.w);
            return new Vector4(
                mapTopLeft.x - offset.x,
                mapTopLeft.y - offset.y,
                mapBottomRight.x + offset.x,
                mapBottomRight.y + offset.y);
        }
    }

    private Vector2 PlayableAreaTopLeft
    {
        get
        {
            return new Vector2(PlayableArea.x, PlayableArea.y);
        }
    }

    private Vector2 PlayableAreaBottomRight
    {
        get
        {
            return new Vector2(PlayableArea.z, PlayableArea.w);
        }
    }

    private Vector2 CamPlayableAreaTopLeft
    {
        get
        {
            return new Vector2(cameraMapArea.x, cameraMapArea.y);
        }
    }

    private Vector2 CamPlayableAreaBottomRight
    {
        get
        {
            return new Vector2(cameraMapArea.z, cameraMapArea.w);
        }
    }

    /// <summary>
    /// Shifts the menu so the current level's menu position, lerped toward menuCameraPosition by
    /// factor, sits at the world origin, and moves the level object onto its icon. Factor 0 centers
    /// the level and 1 centers menuCameraPosition; the dictionary lookup throws if the current
    /// level has no icon.
    /// </summary>
    public void PositionMenu(float factor = 0)
    {
        Transform levelTrans = levelIcons[MainScript.instance.CurrentLevelId].transform;
        Vector3 menuPos = levelTrans.GetMenuPosition();
        menu.transform.position = -Vector2.Lerp(menuPos, levelSelection.menuCameraPosition, factor);
        MainScript.instance.CurrentLevelObject.transform.position = levelTrans.position;
    }

    /// <summary>
    /// Grid only: lays it out again and recomputes zoomOutFactor.
    /// </summary>
    public void UpdateLevelSelectionMenu()
    {
        if (sqs)
        {
            sqs.ListUpdated();
            UpdateCameraZoomFactor();
        }
    }

    void ApplySquareSortSettings(SquareSort sqs)
    {
        sqs.leftOffset = levelSelection.leftOffset;
        sqs.standardItemSize = levelSelection.standardItemSize;
    }

    /// <summary>
    /// Adds a child sprite named levelDescription to parent. With useScreenshot it shows the
    /// screenshot at sorting order -1. Otherwise it copies sprite, color and material from modelSr,
    /// or uses texture when modelSr is null, at the given sorting order.
    /// </summary>
    void InstantiateEnemyIcon(GameObject parent, SpriteRenderer modelSr, Sprite texture = null, int sortingOrder = -1)
    {
        GameObject iconObj = new GameObject();
        iconObj.name = "levelDescription";
        SpriteRenderer sr = iconObj.AddComponent<SpriteRenderer>();
        if (useScreenshot)
        {
            sr.sprite = screenshot;
            sr.sortingOrder = -1;
        }
        else
        {
            if (modelSr)
            {
                sr.sprite = modelSr.sprite;
                sr.color = modelSr.color;
                sr.material = modelSr.material;
            }
            else
            {
                sr.sprite = texture;
            }

            sr.sortingOrder = sortingOrder;
        }
        ApplyIconObjectSettings(iconObj, parent);
    }

    /// <summary>
    /// Attaches the icon at the parent's origin at 0.3 scale. It then sets
    /// deactivateAsSoonAsFullyVisible to false on the icon's ParentTransparencyAdopter (adding one
    /// if absent) and on every descendant that has one.
    /// </summary>
    void ApplyIconObjectSettings(GameObject iconObj, GameObject parent)
    {
        iconObj.transform.parent = parent.transform;
        iconObj.transform.localPosition = Vector3.zero;
        iconObj.transform.localScale = new Vector2(0.3f, 0.3f);
        if (!iconObj.GetComponent<ParentTransparencyAdopter>())
        {
            var pta = iconObj.AddComponent<ParentTransparencyAdopter>();
            pta.deactivateAsSoonAsFullyVisible = false;
        }
        DeactivatePTAsInChildren(iconObj);
    }

    /// <summary>
    /// Depth-first over all descendants.
    /// </summary>
    void DeactivatePTAsInChildren(GameObject parent)
    {
        foreach (Transform icon in parent.transform)
        {
            var pta = icon.GetComponent<ParentTransparencyAdopter>();
            if (pta)
            {
                pta.deactivateAsSoonAsFullyVisible = false;
            }
            DeactivatePTAsInChildren(icon.gameObject);
        }
    }

    void InstantiateEnemyIcon(GameObject parent, GameObject prefab)
    {
        GameObject iconObj = Instantiate(prefab);
        ApplyIconObjectSettings(iconObj, parent);
    }

    /// <summary>
    /// Sorting order drops by one per sprite, so three sprites get -1, -2 and -3 and earlier ones
    /// render above later ones.
    /// </summary>
    void InstantiateEnemyIcon(GameObject parent, Sprite[] icons)
    {
        int sortingOrder = -1;
        foreach (Sprite iconTexture in icons)
        {
            InstantiateEnemyIcon(parent, null, iconTexture, sortingOrder);
            sortingOrder--;
        }
    }

    /// <summary>
    /// Sets alpha 0 on every registered icon's SpriteRenderer.
    /// </summary>
    void SetIconTransparency()
    {
        foreach (LevelIcon li in levelIcons.Values)
        {
            li.GetComponent<SpriteRenderer>().SetTransparency(0);
        }
    }

    /// <summary>
    /// Applies factor to the current level's icon and to the shared connection line material; other
    /// icons are not touched.
    /// </summary>
    public void UpdateIconTransparency(float factor)
    {
        var l = MainScript.instance.CurrentLevelId;
        levelIcons[l].SetTransparency(factor);

        if (connectionLineMaterial)
        {
            var col = connectionLineMaterial.color;
            col.a = factor;
            connectionLineMaterial.color = col;
        }
    }

    public float CameraZoomFactor
    {
        get { return _zoomFactor; }
        private set
        {
            _zoomFactor = value;
        }
    }

    /// <summary>
    /// Converts an orthographic height into a zoom factor by dividing by the height at full
    /// zoom-out; standard height 5 and zoomOutFactor 40 turn 100 into 0.5. Values at or above the
    /// full overview are logged and capped at 0.99.
    /// </summary>
    public void ZoomCameraInUnits(float orthHeight, bool updatePosition = false, Vector3 targetPosition = new Vector3())
    {
        float factor = orthHeight / (MainScript.instance.standardOrthographicHeight * levelSelection.zoomOutFactor);
        if (factor >= 1)
        {
            factor = 0.99f;
            Utility.LogError("Zoom factor larger than complete map overview");
        }
        ZoomCamera(Mathf.Min(1, factor), updatePosition, targetPosition);
    }

    /// <summary>
    /// Starts DoZoom; any zoom already running stops on its next frame.
    /// </summary>
    public void ZoomCamera(float factor, bool updatePosition = false, Vector3 targetPosition = new Vector3())
    {
        StartCoroutine(DoZoom(factor, updatePosition, targetPosition));
    }

    public void ChangeCameraZoom(float deltaFactor)
    {
        SetCameraZoom(CameraZoomFactor + deltaFactor);
    }

    /// <summary>
    /// Sets orthographic size to standard height × LerpWithoutClamp(1, zoomOutFactor, factor), so 0
    /// gives the standard height, 1 the full overview, and values outside 0..1 extrapolate. The
    /// following steps compare against the previous CameraZoomFactor, so they must run before it is
    /// overwritten.
    /// </summary>
    public void SetCameraZoom(float factor)
    {
        MainScript.instance.mainCam.orthographicSize = MainScript.instance.standardOrthographicHeight * Utility.LerpWithoutClamp(1, levelSelection.zoomOutFactor, factor);

		// The game fades with the zoom while the factor grows, or always if pauseTimeZoomedIn is
		// non-zero.
		if (factor > CameraZoomFactor || levelSelection.pauseTimeZoomedIn != 0)
        {
            MainScript.instance.GameTransparency = (1 - factor) * MainScript.instance.GameSpeedNormalized;
        }

        // Player transparency runs from 1 at factor 0 down to 0 at zoomLevels[1] and beyond;
        // zoomLevels[1] of 0.2 and factor 0.1 give 0.5.
        float playerTrans = Mathf.Max(0, zoomLevels[1] - factor) / zoomLevels[1];
        
        // While the factor grows the player value can only drop; otherwise it is set directly.
        bool zoomedIn = factor > CameraZoomFactor;
        if (!zoomedIn)
        {
            Player.instance.PlayerTransparency = playerTrans;
        }
        else
        {
            Player.instance.PlayerTransparency =  Mathf.Min(Player.instance.PlayerTransparency, playerTrans);
        }
        
		// InGame is decided on the value clamped at 0; afterwards the stored factor is set back to
		// the argument.
		CameraZoomFactor = factor;
        if (CameraZoomFactor < 0)
        {
            CameraZoomFactor = 0;
        }

        // Uses InGame from before this call, so the grid is refreshed while the previous step was
        // still in game, such as the first frame of zooming out.
        if (MainScript.instance.InGame)
        {
            UpdateLevelSelectionMenu();
        }

        // The current icon fades opposite to the player.
        UpdateIconTransparency(1 - playerTrans);

        MainScript.instance.InGame = CameraZoomFactor == 0;
        CameraZoomFactor = factor;

        ActivateOrDeactivateMenu();
    }

    /// <summary>
    /// Toggles the menu root only when its state has to change.
    /// </summary>
    void ActivateOrDeactivateMenu()
    {
        if (MainScript.instance.InGame || disableMenuExternally)
        {
            if (menu.activeSelf)
            {
                menu.SetActive(false);
            }
        }
        else
        {
            if (!menu.activeSelf)
            {
                menu.SetActive(true);
            }
        }
    }

    /// <summary>
    /// With the grid, makes the full-zoom-out height equal to the grid's boundary size: boundary 50
    /// and standard height 5 give 10, and factor 1 then yields orthographic size 50.
    /// </summary>
    public void UpdateCameraZoomFactor()
    {
        if (sqs)
        {
            levelSelection.zoomOutFactor = sqs.BoundarySize / MainScript.instance.standardOrthographicHeight;
        }
    }

    public Zooming IsZooming { get; private set; }

    /// <summary>
    /// Takes a new coroutine id and sets IsZooming: In when the target is below the current factor,
    /// Out otherwise. It blocks input and lerps the factor over the in or out duration with
    /// zoomCurve easing. With updatePosition the camera also moves from its start to the target,
    /// both menu-relative.
    /// </summary>
    public IEnumerator DoZoom(float targetZoom, bool updatePosition, Vector3 targetCameraPosition)
    {
        activeCoroutine++;
        int coroutineId = activeCoroutine;
        IsZooming = (targetZoom < CameraZoomFactor) ? Zooming.In : Zooming.Out;
        MainScript.instance.MenuControllable = false;
        float initialZoom = CameraZoomFactor;
        float duration = 1;

        duration *= (targetZoom < CameraZoomFactor) ? levelSelection.zoomInDuration : levelSelection.zoomOutDuration;
        Vector3 startCameraPositon = CurrentCameraPosition;
        float time = 0;
        // Runs at least one frame; progress is clamped, so a zero duration jumps to the end.
        while (time <= duration)
        {
            // A newer zoom has started; IsZooming and input are left to it.
            if (activeCoroutine != coroutineId)
            {
                yield break;
            }
            
            time += Time.deltaTime;
            float progress = time / duration;
            progress = Mathf.Clamp(progress, 0, 1);
            progress = levelSelection.zoomCurve.Evaluate(progress);
            float factor = Mathf.Lerp(initialZoom, targetZoom, progress);
            SetCameraZoom(factor);
            if (updatePosition)
            {
                PositionCamera(startCameraPositon, targetCameraPosition, progress, false);
            }
            yield return null;
        }
        // Lands exactly on the target, which FullyZoomedOut relies on, then returns input unless a
        // camera move is still running.
        SetCameraZoom(targetZoom);
        IsZooming = Zooming.None;
        if (!isMoving)
        {
            MainScript.instance.MenuControllable = true;
        }
    }

	/// <summary>
	/// Moves the menu so the current icon's menu position is at the origin and shifts the camera by
	/// the same offset so the view does not jump. It then puts the level object at the origin.
	/// </summary>
	public void SetCurrentLevelIconToZero()
	{
		Vector3 desiredMenuPos = MainScript.instance.CurrentLevelIcon.transform.GetMenuPosition();
		Vector3 menuToCameraOffset = -desiredMenuPos - menu.transform.position;
		menu.transform.position = -desiredMenuPos;
		MainScript.instance.mainCam.transform.position += menuToCameraOffset;
        MainScript.instance.CurrentLevelObject.transform.position = Vector3.zero;
	}

    /// <summary>
    /// Remembers the map camera position and zoom for the way back, then fades icon objects and
    /// purse dots in parallel while zooming to factor 0 on the icon. Once the zoom and the level's
    /// start fade have finished, unused assets are unloaded and instance pools refilled; when a
    /// TVOSMenu exists, exit to home is blocked.
    /// </summary>
    public IEnumerator DoZoomIntoLevel(LevelIcon li)
	{
		lastMapCameraPosition = CurrentCameraPosition;
		lastMapCameraZoom = CameraZoomFactor;
        currentZoomLevel = ZoomLevels.InGame;
        
        MainScript.instance.GameState = GameState.Winning;
        Vector3 targetCameraPosition = li.transform.GetMenuPosition();
        
		StartCoroutine (FadeOutPurseDotsQuickly ());
		StartCoroutine (FadeLevelIconObjects (false, true));
        yield return StartCoroutine(DoZoom(0, true, targetCameraPosition));
        yield return StartCoroutine (MainScript.instance.DoFadeOutLevelOnStart ());
        Resources.UnloadUnusedAssets ();
        InstancePoolHandler.instance.RefillPools ();
		if (TVOSMenu.instance) {
			TVOSMenu.instance.PreventExitToHome ();
		}
    }

    /// <summary>
    /// Fades the current icon's fadeOutOnZoomIn renderers in when zooming out and out when zooming
    /// in, over the matching duration. When zooming in with activateAsSoonAsInGame, it then waits
    /// until the game is active and makes them opaque again.
    /// </summary>
    IEnumerator FadeLevelIconObjects(bool zoomOut, bool activateAsSoonAsInGame = true)
    {
        if (MainScript.instance.CurrentLevelIcon.fadeOutOnZoomIn.Count > 0)
        {
            yield return StartCoroutine(Utility.ProgressOverTime(delegate (float progress)
            {
                foreach (SpriteRenderer renderer in MainScript.instance.CurrentLevelIcon.fadeOutOnZoomIn)
                {
                    renderer.SetTransparency(zoomOut ? progress : 1 - progress);
                }
            }, zoomOut ? levelSelection.zoomOutDuration : levelSelection.zoomInDuration));
        }

        if (!zoomOut && activateAsSoonAsInGame)
        {
            while (!MainScript.instance.InGame)
            {
                yield return null;
            }

            foreach (SpriteRenderer renderer in MainScript.instance.CurrentLevelIcon.fadeOutOnZoomIn)
            {
                renderer.SetTransparency(1);
            }
        }
    }

    /// <summary>
    /// Fades the shared purse-dot material and then the shared drop material to alpha 0, one after
    /// the other. It then waits until the game is active and sets both back to opaque; nothing
    /// happens if the purse-dot material is missing.
    /// </summary>
    IEnumerator FadeOutPurseDotsQuickly()
    {
        Material purseDotMat = PurseDot.sharedMaterial;
        Material dropMat = PurseDot.dropSharedMaterial;

        if (!purseDotMat)
        {
            yield break;
        }

        yield return StartCoroutine(Utility.ProgressOverTime(delegate (float progress)
        {
            purseDotMat.color = new Color(purseDotMat.color.r, purseDotMat.color.g, purseDotMat.color.b, (1 - progress));
        }, purseDotFadeOutDuration));

        yield return StartCoroutine(Utility.ProgressOverTime(delegate (float progress)
        {
            dropMat.color = new Color(dropMat.color.r, dropMat.color.g, dropMat.color.b, (1 - progress));
        }, purseDotFadeOutDuration));

        while (!MainScript.instance.InGame)
        {
            yield return null;
        }

        purseDotMat.color = new Color(purseDotMat.color.r, purseDotMat.color.g, purseDotMat.color.b, 1);
        dropMat.color = new Color(dropMat.color.r, dropMat.color.g, dropMat.color.b, 1);
    }

    /// <summary>
    /// Camera position relative to the menu root, the coordinate space used by MoveCamera, DoZoom
    /// and the drag code.
    /// </summary>
    public Vector3 CurrentCameraPosition
    {
        get { return MainScript.instance.mainCam.transform.position - menu.transform.position; }
    }

    /// <summary>
    /// worldPos equal to Vector3.zero means keep the current position. The zoom-out sound plays
    /// when the target is above the current factor, the zoom-in sound when below, none when equal.
    /// After the zoom, onFinish runs, full-zoom-out listeners fire if the target was 1, and the
    /// player is reattached to the menu.
    /// </summary>
    public IEnumerator DoZoomOutToLevelSelection(float percentage = 1, Callback onFinish = null, Vector3 worldPos = new Vector3())
    {
        StartCoroutine(FadeLevelIconObjects(true));
        
        AudioManager.instance.FadeMusic(zoomMusicFadeCurve, levelSelection.zoomOutDuration * 2);
        
        PrepareZoomToMap();

        Vector3 targetCamPos = CurrentCameraPosition;
        bool updatePosition = (worldPos != default(Vector3));
        
        if (updatePosition)
        {
            targetCamPos = worldPos;
        }

        if (percentage > CameraZoomFactor)
        {
            AudioManager.instance.PlaySound(SoundEvents.uiZoomOut);
        }
        else if(percentage < CameraZoomFactor)
        {
            AudioManager.instance.PlaySound(SoundEvents.uiZoomIn);
        }

        yield return StartCoroutine(DoZoom(percentage, updatePosition, targetCamPos));
        
        if (onFinish != null)
        {
            onFinish.Invoke();
        }

        if (percentage == 1)
        {
            Utility.Trigger(OnZoomingOutFullyFinished);
        }

        ZoomToMapFinished();
    }

    /// <summary>
    /// Hides icons, refreshes the grid and sets game state Winning before a zoom to the map; being
    /// static, it goes through Instance.
    /// </summary>
    static void PrepareZoomToMap()
    {
        IconHandler.showIcons = false;
        Instance.UpdateLevelSelectionMenu();
        MainScript.instance.GameState = GameState.Winning;
    }

    /// <summary>
    /// Parents the player to the menu so it moves with it, and deactivates the level object.
    /// </summary>
    void ZoomToMapFinished()
    {
        Player.instance.transform.parent = menu.transform;
        MainScript.instance.CurrentLevelObject.SetActive(false);
    }

	/// <summary>
	/// Its argument order differs from DoZoomOutToLevelSelection.
	/// </summary>
	public void ZoomOutToLevelSelection(float percentage, Vector3 worldPos, Callback onFinish = null)
    {
        AudioManager.instance.PlaySound3D(SoundEvents.levelSelectionButton, Vector3.zero);
        AudioManager.instance.TriggerSoundEvent(SoundEvents.levelSelectionEvent, Vector3.zero);
        IconHandler.showIcons = false;
        StartCoroutine(DoZoomOutToLevelSelection(percentage, onFinish, worldPos));
    }

    /// <summary>
    /// The setter writes only on change.
    /// </summary>
    public ZoomLevels currentZoomLevel
    {
        get
        {
            return _currentZoomLevel;
        }
        set
        {
            if (value != _currentZoomLevel)
            {
                _currentZoomLevel = value;
            }
        }
    }

    /// <summary>
    /// Zooms out one step from the current level, pausing the game first. If a gate animation is in
    /// a transition with showMenuIconOnLevelFinish set, the animation is skipped instead and no
    /// zoom happens. Coming from the game, the camera returns to where the map was left, and the
    /// saved zoom is reused when it was beyond zoomLevels[1].
    /// </summary>
    public void ZoomOutToLevelSelectionCallback()
    {
		MainScript.instance.GameSpeed = 0;

        if (Gate.showMenuIconOnLevelFinish && MainScript.instance.InTransition)
        {
            Gate.currentInstance.SkipAnimation();
            return;
        }
        
		var pos = Vector3.zero;
		float zoomFactor = -1;
		if (currentZoomLevel == ZoomLevels.InGame)
		{
			pos = lastMapCameraPosition;
			if (lastMapCameraZoom > Instance.zoomLevels[1])
			{
				zoomFactor = lastMapCameraZoom;
			}
		}

		ZoomOutToLevelSelectionCallback(pos, 1, zoomFactor);
    }

    /// <summary>
    /// Moves zoomStep levels through ZoomLevels and zooms to the matching factor; Vector3.zero for
    /// worldPos means no position given. From InGame with step 1 the target is zoomLevels[1] or the
    /// override. A step landing on CurrentWorldFullyVisible zooms to 1 over the center of
    /// cameraMapArea. Any higher step recomputes the map, zooms to 1 over the playable-area center
    /// and clamps the level to the last index.
    /// </summary>
    public void ZoomOutToLevelSelectionCallback(Vector3 worldPos, int zoomStep = -1, float overrideZoomPercentage = -1)
    {
        // Lens flares come on when leaving the game or the world view, at half intensity except on
        // Low quality.
        if(currentZoomLevel == ZoomLevels.InGame || currentZoomLevel == ZoomLevels.CurrentWorldFullyVisible)
        {
            if(Quality.instance.level != Quality.Level.Low)
            {
                MainScript.instance.renderSettings.LensFlareScript.GeneralIntensityMultiplicator = FlaresAndBloom.halfIntensity;
                MainScript.instance.renderSettings.LensFlareScript.Activate(0.5f, true);
            }
            else
            {
                MainScript.instance.renderSettings.LensFlareScript.Activate(0.5f);
            }
            
            // An icon can name its own zoom-out target.
            if (worldPos == default(Vector3) && MainScript.instance.CurrentLevelIcon.overrideZoomOutPosition)
            {
                worldPos = MainScript.instance.CurrentLevelIcon.overrideZoomOutPosition.GetMenuPosition();
            }
        }
        
        int nextLevelStep = (int)currentZoomLevel + zoomStep;

        // Stepping in from the full world view restores the live map and re-enables the menu.
        if(currentZoomLevel == ZoomLevels.CurrentWorldFullyVisible && zoomStep < 0)
        {
            LoadRenderTextureForFullyZoomedOutVersion.instance.HandleOnZoomingBackIn(worldPos);
            Utility.Trigger(OnZoomingBackIn);
            disableMenuExternally = false;
        }

        float targetPercentage = 0;
        
        // Past the end of the list the target stays 0 unless a branch below sets it.
        if (nextLevelStep < zoomLevels.Count)
        {
            targetPercentage = zoomLevels[nextLevelStep];

            // -1 means no override.
            if (overrideZoomPercentage != -1f)
            {
                targetPercentage = overrideZoomPercentage;
            }
        }

        if (nextLevelStep == 2)
        {
            // Fully zoomed out.
            targetPercentage = 1;
            if (worldPos == default(Vector3))
            {
                worldPos = CamPlayableAreaCenter;
            }
            Utility.Trigger(OnZoomingOutFully);
        }
        else if (nextLevelStep > 2)
        {
            UpdateMapDimensions();
            if (worldPos == default(Vector3))
            {
                worldPos = PlayableAreaCenter;
            }
            targetPercentage = 1;
            nextLevelStep = zoomLevels.Count - 1;
        }

        currentZoomLevel = (ZoomLevels)nextLevelStep;
        ZoomOutToLevelSelection(targetPercentage, worldPos);
    }

    /// <summary>
    /// Steps one level out without animation, or one level in when already at the last level, sets
    /// the factor at once and does the same preparation and cleanup as the animated path. Lens
    /// flares get half intensity, or are switched off on Low quality, and input returns unless a
    /// camera move runs.
    /// </summary>
    public void ZoomOutToLevelSelectionImmediately()
    {
        int nextLevelStep = (int)currentZoomLevel + 1;
        if (nextLevelStep >= zoomLevels.Count)
        {
            nextLevelStep = (int)currentZoomLevel - 1;
        }

        currentZoomLevel = (ZoomLevels)nextLevelStep;
        float targetPercentage = zoomLevels[(int)currentZoomLevel];

        AudioManager.instance.TriggerSoundEvent(SoundEvents.levelSelectionEvent, Vector3.zero);
        PrepareZoomToMap();
        SetCameraZoom(targetPercentage);
        ZoomToMapFinished();
        Debug.Log(Quality.instance.level);
        if (Quality.instance.level != Quality.Level.Low)
        {
            MainScript.instance.renderSettings.LensFlareScript.GeneralIntensityMultiplicator = FlaresAndBloom.halfIntensity;
        }
        else
        {
            MainScript.instance.renderSettings.LensFlareScript.Activate(0f, false);
        }
        IsZooming = Zooming.None;
        if (!isMoving)
        {
            MainScript.instance.MenuControllable = true;
        }
    }

    /// <summary>
    /// Input is handled first so menu visibility reflects any state it changed.
    /// </summary>
    void Update()
    {
        HandleCameraTouchMovement();

        ActivateOrDeactivateMenu();
    }
    
    /// <summary>
    /// While input is locked, the virtual camera follows the main camera.
    /// </summary>
    void UpdateVirtualCameraPosition()
    {
        if (InputLocked)
        {
            virtualCamera.transform.position = MainScript.instance.mainCam.transform.position;
        }
    }

    Vector3 movementLastFrame;
    Vector3 movement;

    void UpdateVirtualCameraSpherePosition()
    {
    }

    public void PositionVirtualCameraSphereAtVirtualCameraPosition()
    {
        virtualCameraSphere.transform.position = virtualCamera.transform.position;
    }

    /// <summary>
    /// Any running move or zoom, being in game or in transition, disabled menu control, full
    /// zoom-out or tutorial mode locks map input.
    /// </summary>
    public bool InputLocked
    {
        get
        {
            bool locked = isMoving || IsZooming != Zooming.None || MainScript.instance.InGame || MainScript.instance.InTransition ||
                !MainScript.instance.MenuControllable || FullyZoomedOut;
            locked = locked || InTutorialLevels;
            return locked;
        }
    }

    /// <summary>
    /// Reads the pinch value even when locked; when locked, the drag handler is disabled and
    /// nothing else happens.
    /// </summary>
    void HandleCameraTouchMovement()
    {
        if (dragHandler == null)
        {
            dragHandler = GetComponent<MapDrag>();
        }

        float pinch = PinchAndZoom.PinchVal;
        if (InputLocked)
        {
            dragHandler.enabled = false;
            return;
        }

        // Converts the normalized pinch to world units along the horizontal screen axis, then to a
        // factor change by dividing by the full-overview height: 20 units with standard height 5
        // and zoomOutFactor 40 add 0.1. The result is clamped to zoomLevels[1]..1; below 0.5 it is
        // applied directly, otherwise one animated step out starts. Dragging stays off during a
        // pinch.
        if (PinchAndZoom.hasChanged)
        {
            Vector2 pin = NormalizedDeltaToScreenDelta(new Vector2(pinch, 0));
            pinch = pin.x;
            float newZF = Mathf.Clamp(CameraZoomFactor + (pinch / (MainScript.instance.standardOrthographicHeight * levelSelection.zoomOutFactor)), zoomLevels[1], 1);

            if (newZF < maxPinchBeforeFullZoomOut)
            {
                SetCameraZoom(newZF);
            }
            else
            {
                Instance.ZoomOutToLevelSelectionCallback();
            }
            dragHandler.enabled = false;
        }
        else
        {
            bool noFingerOnTouch = Input.touchCount == 0;
            // Dragging resumes only once all fingers are lifted and the view is not fully zoomed
            // out; the scroll baseline is reset first so the pause does not count as a drag.
            if (!dragHandler.enabled && noFingerOnTouch && !FullyZoomedOut)
            {
                lastScrollPosition = dragHandler.CurrentScroll;
                dragHandler.enabled = true;
            }

            if (dragHandler.enabled)
            {
                // Only the scroll change since the last frame moves the camera, converted to world
                // units and clamped to the playable area.
                Vector2 dragDelta = dragHandler.CurrentScroll - lastScrollPosition;
                lastScrollPosition = dragHandler.CurrentScroll;
                Vector2 screenDelta = NormalizedDeltaToScreenDelta(dragDelta);

                // In VR mode the vertical direction is inverted.
                if (Player.instance.VrMode)
                {
                    screenDelta = new Vector2(screenDelta.x, -screenDelta.y);
                }

                if(screenDelta != Vector2.zero)
                    PositionCameraInsidePlayableArea(CurrentCameraPosition + ((Vector3)screenDelta), false);
            }
        }
    }

    void OnFingerReleased()
    {
    }

    void OnDestroy()
    {
        TouchInputHandler.OnFingerReleased -= OnFingerReleased;
    }

    /// <summary>
    /// Snaps the virtual camera to the nearest unlocked or finished icon; with none, the lookup
    /// gives -1 and nothing moves.
    /// </summary>
    void SetVirtualCameraToClosestLevelIcon()
    {
        int levelId = GetLevelClosestToVirtualCamera(false);
        if (levelIcons.ContainsKey(levelId))
        {
            virtualCamera.transform.position = levelIcons[levelId].transform.position;
        }
    }

    /// <summary>
    /// The setter passes the value to the touch handler's map drag before storing it.
    /// </summary>
    static public bool UseVirtualCameraOnTVOS
    {
        get { return _useVirtualCameraOnTVOS; }
        set
        {
            TouchInputHandler.instance.SetMapDrag(value);
            _useVirtualCameraOnTVOS = value;
        }
    }

    public static bool flipMapMovementOnTVOS = false;

    /// <summary>
    /// Scales a 0..1 screen delta to pixels before converting it to world units.
    /// </summary>
    Vector2 NormalizedDeltaToScreenDelta(Vector2 dragDelta)
    {
        return PixelDeltaToScreenDelta(new Vector2(dragDelta.x * Screen.width, dragDelta.y * Screen.height));
    }

    /// <summary>
    /// Converts a pixel offset into a world offset by subtracting the world point of the screen
    /// origin, so the camera position cancels out. With an orthographic camera of size 5 on a
    /// 1000-pixel-high screen, 10 units span the height, so 100 pixels give 1 unit.
    /// </summary>
    Vector2 PixelDeltaToScreenDelta(Vector2 dragDelta)
    {
        if (dragDelta == Vector2.zero) return Vector2.zero;

        Vector2 base0 = MainScript.instance.mainCam.ScreenToWorldPoint(new Vector2(0, 0));
        return (Vector2) MainScript.instance.mainCam.ScreenToWorldPoint(dragDelta) - base0;
    }

    public enum MenuType { Standard, Map }
    /// <summary>
    /// Order matters: values are used as integer steps and as indices into zoomLevels.
    /// </summary>
    public enum ZoomLevels { InGame, MapDrag, CurrentWorldFullyVisible, AllWorldsFullyVisible }
    public enum Zooming { None, Out, In }
}
