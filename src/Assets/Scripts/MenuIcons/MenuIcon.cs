/*
 * Base for menu icons. Start finds the IconHandler on the same object and wires the subclass's
 * Condition and ButtonClicked into it; in VR mode the condition always returns false. Subclasses
 * can gate on a level being unlocked: the callback runs at once if the level is already not
 * locked, otherwise when LevelIcon raises OnLevelUnlocked. Highlight shows a glow copy and
 * enlarges and raises the icon relative to start values that are captured only once.
 */
using UnityEngine;
using System.Collections.Generic;

public abstract class MenuIcon : MonoBehaviour
{

    const float iconSpeed = 8f;
    protected IconHandler iconHandler;
    public SpriteRenderer rect;

    bool startValuesSet;
    public Vector3 originalLocalPos { get; set; }

    protected bool alreadyUnlockedFromBeginning;
    bool onLevelUnlockedRegistered;
	protected Vector3 originalSize, targetIconSize, targetIconPos;

    const float selectionSizeIncrease = 1.2f;
    Vector3 selectionOffset = new Vector3(0f, 0.2f, 0f);

	bool highlighted;
	public void UpdateTargetPos()
	{
		targetIconPos = highlighted ? originalLocalPos + selectionOffset : originalLocalPos;
	}
    public void Highlight(bool value)
	{
		// The glow object is created on the first Highlight call and copies the sprite and sorting
		// of the icon.
		if (glowCopy == null)
		{
			glowCopy = new GameObject("glow");
			glowCopy.transform.SetParentAndLocalPosition(transform);
            glowCopy.transform.localScale = Vector3.one;
  			var renderer = glowCopy.AddComponent<SpriteRenderer>();
			var originalRenderer = GetComponent<SpriteRenderer>();
			renderer.sprite = originalRenderer.sprite;
			renderer.sortingLayerID = originalRenderer.sortingLayerID;
			renderer.sortingOrder = originalRenderer.sortingOrder;
   			glowCopy.AddComponent<ParentTransparencyAdopter>();
		}
		
		highlighted = value;
		glowCopy.SetActive(highlighted);
		
		// Start values are captured by whichever of Highlight or Start runs first. For example, a
		// scale of 1 becomes 1.2 when highlighted, and the icon moves 0.2 up.
		if (!startValuesSet)
			SetStartValues();

        if (value)
        {
			targetIconSize = originalSize * selectionSizeIncrease;
			targetIconPos = originalLocalPos + selectionOffset;

			transform.localScale = targetIconSize;
            transform.localPosition = targetIconPos;
        }
        else
        {
			targetIconSize = originalSize;
			targetIconPos = originalLocalPos;

			transform.localScale = targetIconSize;
            transform.localPosition = targetIconPos;
        }
    }

	GameObject glowCopy;
    
    public void SetRectSprite(Sprite sprite)
    {
        rect.sprite = sprite;
    }

    void SetStartValues()
    {
        startValuesSet = true;
        originalSize = transform.localScale;
        originalLocalPos = transform.localPosition;
        targetIconPos = originalLocalPos;
        targetIconSize = originalSize;
    }

    Dictionary<int, Callback> requiredUnlockIds = new Dictionary<int, Callback>();
    /// <summary>
    /// alreadyUnlockedFromBeginning reflects only the latest call, and HomeIcon calls this twice.
    /// The handler is added to the static event once per icon. A repeated id logs an error and
    /// replaces the earlier callback.
    /// </summary>
    protected void SetUpRequiredUnlockedLevel(int id, Callback OnLevelUnlocked)
    {
        if (LevelSelectionCreator.Instance.levelIcons.ContainsKey(id) && LevelSelectionCreator.Instance.levelIcons[id].iconState != IconState.Locked)
        {
            alreadyUnlockedFromBeginning = true;
            OnLevelUnlocked();
        }
        else
        {
            alreadyUnlockedFromBeginning = false;
            if (!onLevelUnlockedRegistered)
            {
                LevelIcon.OnLevelUnlocked += CheckLevel;
                onLevelUnlockedRegistered = true;
            }
            if (requiredUnlockIds.ContainsKey(id))
            {
                Debug.LogError("Key " + id + " already registered. Overwriting.");
            }
            requiredUnlockIds[id] = OnLevelUnlocked;
        }
    }

    /// <summary>
    /// Runs and removes the callback for the unlocked id. The break is needed because the foreach
    /// over Keys must not continue after the dictionary is changed. Once no ids remain, the icon
    /// unsubscribes.
    /// </summary>
    void CheckLevel(int id)
    {
        foreach (int key in requiredUnlockIds.Keys)
        {
            if (id == key)
            {
                requiredUnlockIds[key]();
                requiredUnlockIds.Remove(key);
                break;
            }
        }
        if (requiredUnlockIds.Count == 0)
        {
            onLevelUnlockedRegistered = false;
            LevelIcon.OnLevelUnlocked -= CheckLevel;
        }
    }

    protected virtual void OnDestroy()
    {
        // Unsubscribes so that the static event no longer calls a destroyed icon.
        LevelIcon.OnLevelUnlocked -= CheckLevel;
    }

    protected virtual void Start()
    {
        // Subclasses that define their own Start must call this, or their Condition and
        // ButtonClicked never reach the handler.
        iconHandler = GetComponent<IconHandler>();
        if (!startValuesSet)
            SetStartValues();
        if (Player.instance.VrMode)
            iconHandler.IconCondition = ReturnFalse;
        else
            iconHandler.IconCondition = Condition;
        iconHandler.OnClick = ButtonClicked;
    }

    protected virtual void Update()
    {
        
    }

    public bool ReturnFalse()
    {
        return false;
    }

    public abstract bool Condition();
    public abstract void ButtonClicked();
}
