using UnityEngine;

// The picture of the whole world shown instead of the live map while it is fully zoomed out: its object
// (fullyZoomedOutVersion) is switched on when LevelSelectionCreator zooms out fully, and off again by
// HandleOnZoomingBackIn when the map zooms back in (towards worldPos).
public class LoadRenderTextureForFullyZoomedOutVersion : MonoBehaviour
{
    public static LoadRenderTextureForFullyZoomedOutVersion instance;

    public GameObject fullyZoomedOutVersion;

    public bool Shown { get; private set; }

    void Awake()
    {
        instance = this;
    }

    void Start()
    {
        LevelSelectionCreator.Instance.OnZoomingOutFully += HandleOnZoomingOutFully;
        SetShown(false);
    }

    void OnDestroy()
    {
        if (LevelSelectionCreator.Instance)
            LevelSelectionCreator.Instance.OnZoomingOutFully -= HandleOnZoomingOutFully;
    }

    void HandleOnZoomingOutFully()
    {
        SetShown(true);
    }

    public void HandleOnZoomingBackIn(Vector3 worldPos)
    {
        SetShown(false);
    }

    void SetShown(bool value)
    {
        Shown = value;
        if (fullyZoomedOutVersion)
            fullyZoomedOutVersion.SetActive(value);
    }
}
