/*
 * Moves a highlight sprite onto the level icon that MapSelection reports as newly highlighted, and
 * fades the sprite in or out. Start subscribes to that event and detaches the object from its
 * parent. HighlightChanged records the new target and when the change happened. LateUpdate then
 * fades toward full or zero visibility and either snaps to the target or, with lerpTowardsTarget,
 * slides there over movementDuration. The static isEnabled switch hides it completely.
 */
using UnityEngine;

public class TVOSHighlight : MonoBehaviour
{
    private SpriteRenderer renderer2D;
    public bool onlyShowOnUnfinishedLevelIcons = true;
    private LevelIcon targetLevelIcon;

    public static bool isEnabled = false;

    /// <summary>
    /// -10 is far enough in the past that Time.time minus timestamp exceeds movementDuration, so
    /// LateUpdate snaps instead of sliding.
    /// </summary>
    private const float inactiveTimeStamp = -10f;
    private Vector3 lastTarget = Vector3.zero;
    private float timestamp = inactiveTimeStamp;
    private const float movementDuration = 0.3f;

    private const float fadeSpeed = 0.3f;
    private float targetVisibility = 0;
    private float currentVisibility = 0;

    private Transform target;

    public bool lerpTowardsTarget;

    void Start()
    {
        renderer2D = GetComponent<SpriteRenderer>();
        MapSelection.instance.OnLatestHighlightChanged += HighlightChanged;
        // Detached so its world position is set directly and is not carried along by a parent
        // transform.
        transform.parent = null;
        lastTarget = transform.position;
    }

    void HighlightChanged(LevelIcon li)
    {
        if (!li)
            return;
        
        if (lastTarget != Vector3.zero)
        {
            lastTarget = transform.GetMenuPosition();
        }
        else {		
            lastTarget = li.transform.position;
        }
        
        // With onlyShowOnUnfinishedLevelIcons set, only Unlocked icons become the target; other
        // icons keep the old target but still replace targetLevelIcon, which LateUpdate checks.
        if (li.iconState == IconState.Unlocked || !onlyShowOnUnfinishedLevelIcons)
            target = li.transform;
        
        targetLevelIcon = li;
        
        timestamp = (lastTarget != Vector3.zero) ? Time.time : inactiveTimeStamp;
    }

    void LateUpdate()
    {
        if (!isEnabled)
        {
            renderer2D.SetTransparency(0);
            return;
        }
        
        if (MainScript.instance.InTransition || !MainScript.instance.InMap || LevelSelectionCreator.Instance.IsZooming != LevelSelectionCreator.Zooming.None || !target || (targetLevelIcon.iconState == IconState.Finished && onlyShowOnUnfinishedLevelIcons))
        {
            targetVisibility = 0;
        }
        else {
            targetVisibility = 1;
        }

        // A full change from 0 to 1 takes fadeSpeed seconds, i.e. 0.3 s or about 18 frames at 60
        // fps.
        if (targetVisibility > currentVisibility)
            currentVisibility += Time.deltaTime/fadeSpeed;
        else if (targetVisibility < currentVisibility)
            currentVisibility -= Time.deltaTime/fadeSpeed;

        currentVisibility = Mathf.Clamp(currentVisibility, 0, 1);
        renderer2D.SetTransparency(currentVisibility);
        
        if (target)
        {
            if (Time.time - timestamp > movementDuration || !lerpTowardsTarget)
            {
                transform.position = target.transform.position;
            }
            else {
                // 0.15 s after a change, percentage is 0.5, so the sprite sits halfway between the
                // menu-local lastTarget, converted to world space, and the target.
                float percentage = (Time.time - timestamp) / movementDuration;
                Vector3 to = LevelSelectionCreator.Instance.menu.transform.TransformPoint(lastTarget);
                transform.position = Vector3.Lerp(to, target.transform.position, percentage);
            }
        }
    }
}
