/*
 * Drives a decorative object on the level-selection map. Awake reads its components, subscribes to
 * the zoom events that fade it, and links finishAction and buyAction to their LevelIcon triggers,
 * running them at once when the level is already finished or bought. Update starts the attached
 * MapAction at random intervals while the object is on screen. Reveal shows or hides the object
 * with fades. A FinishAction fires only once: it fades the object, moves it to a pivot, or swaps
 * another object for a replacement. Alpha changes all go through SetTransparency, which scales
 * them by transparencyMult.
 */
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

public class MapObject : MonoBehaviour
{
    /// <summary>
    /// Seconds for the zoom fades and for the sprite cross-fade when an object is replaced.
    /// </summary>
    private const float zoomFadeTime = 0.5f;

    public bool debug = false;
    SpriteRenderer renderer2D;
    public float fadeInTime = 0.5f;
    /// <summary>
    /// Multiplies every alpha given to SetTransparency; with 0.5, a fully shown object sits at half
    /// alpha.
    /// </summary>
    public float transparencyMult = 1.0f;
    public float minInterval = 5.0f;
    public float maxInterval = 15.0f;
    public float speed = 50.0f;
    public float rotationSpeed = 3.0f;

    /// <summary>
    /// When set, Awake destroys every Collider2D in the hierarchy, including one on this object,
    /// since GetComponentsInChildren also searches the root.
    /// </summary>
    public bool deleteChildColliders = false;

    SpriteRenderer[] _childSpriteRenderers = null;

    /// <summary>
    /// Looked up once on first use and cached, including this object's own renderer; renderers
    /// added later are not included.
    /// </summary>
    SpriteRenderer[] ChildSpriteRenderers
    {
        get
        {
            if (_childSpriteRenderers == null)
            {
                _childSpriteRenderers = gameObject.GetComponentsInChildren<SpriteRenderer>();
            }
            return _childSpriteRenderers;
        }
    }

    List<ParentTransparencyAdopter> _childPTAs = null;

    /// <summary>
    /// Separate flag so the component search runs only once, whatever it returns.
    /// </summary>
    bool childPTASet = false;

    /// <summary>
    /// Set by Reveal when it shows the object or hides an active one; from then on initial Reveal
    /// calls are ignored.
    /// </summary>
    bool hasBeenRevealedExternally = false;

    void Awake()
    {
        if (deleteChildColliders)
        {
            foreach (var child in GetComponentsInChildren<Collider2D>())
            {
                Destroy(child);
            }
        }

        DebugName();

        renderer2D = GetComponent<SpriteRenderer>();
        action = GetComponent<MapAction>();
        // Picks the first wait, so the action doesn't start on the first visible frame.
        SetNextInterval();
        if (hideObjectWhenFullyZoomedOut)
        {
            LevelSelectionCreator.Instance.OnZoomingOutFully += ZoomingOutFully;
            LevelSelectionCreator.Instance.OnZoomingBackIn += ZoomingBackIn;
            if (debug)
            {
                Debug.Log("Registering fade out callbacks");
            }
        }
        // renderer2D must already be fetched here and before SetTransparency below.
        ApplySharedMaterial();

        if (!hasBeenRevealedExternally)
        {
            SetTransparency(1f);
        }

        if (debug && finishAction.trigger)
        {
            Debug.Log("Has trigger " + finishAction.trigger, this);
        }

        // Runs last, since a trigger that is already finished may call Reveal, which needs
        // renderer2D.
        SetupFinishAndBuyActionOnStart();
    }

    /// <summary>
    /// An icon that is already finished or bought runs its action now as an initial call; otherwise
    /// the handler is subscribed to the icon's event. Reveal can call this again, and
    /// HandleAction's actionTriggered flag stops an action from running twice.
    /// </summary>
    void SetupFinishAndBuyActionOnStart()
    {
        if (finishAction.trigger)
        {
            if (debug)
            {
                Debug.Log("Handle finish action on start: " + finishAction.trigger.iconState, this);
            }
            if (finishAction.trigger.iconState == IconState.Finished)
            {
                HandleOnLevelFinished(true);
            }
            else
            {
                // The event takes the parameterless overload, which passes initialCall false.
                finishAction.trigger.OnLevelFinished += HandleOnLevelFinished;
            }
        }

        if (buyAction.trigger)
        {
            if (debug)
            {
                Debug.Log("Handle buy action on start: " + buyAction.trigger.iconState);
            }
            if (buyAction.trigger.LevelBuy == LevelIcon.LevelBuyState.Bought)
            {
                HandleOnLevelBought(true);
            }
            else
            {
                buyAction.trigger.OnLevelBought += HandleOnLevelBought;
            }
        }
    }

    List<ParentTransparencyAdopter> ChildPTAs
    {
        get
        {
            if (!childPTASet)
            {
                childPTASet = true;

                _childPTAs = GetComponentsInChildren<ParentTransparencyAdopter>().ToList();
            }

            return _childPTAs;
        }
    }

    /// <summary>
    /// Example: value 0.4 with transparencyMult 0.5 passes 0.2 to this renderer and, with
    /// fadeChildObjects, to every cached child sprite.
    /// </summary>
    void SetTransparency(float value)
    {
        renderer2D.SetTransparency(value * transparencyMult);
        if (fadeChildObjects)
        {
            foreach (var child in ChildSpriteRenderers)
            {
                child.SetTransparency(value * transparencyMult);
            }
        }
    }

    /// <summary>
    /// Turns every ParentTransparencyAdopter in the hierarchy back on after a zoom fade starts.
    /// </summary>
    void ReEnablePTA()
    {
        if (ChildPTAs != null)
        {
            ChildPTAs.ForEach((c) => c.enabled = true);
        }
    }

    /// <summary>
    /// Coroutines can't start on an inactive object, so an inactive one jumps straight to alpha 0.
    /// </summary>
    void ZoomingOutFully()
    {
        if (gameObject.activeInHierarchy)
        {
            // 1 - progress turns the rising progress into a falling alpha.
            StartCoroutine(Utility.ProgressOverTime((progress) => SetTransparency(1f - progress), zoomFadeTime));
        }
        else
        {
            SetTransparency(0f);
        }

        ReEnablePTA();

        if (debug)
        {
            Debug.Log("Fading out the object");
        }
    }

    /// <summary>
    /// Removing a handler that was never added does nothing on a C# event, so both can be
    /// unsubscribed without checking hideObjectWhenFullyZoomedOut.
    /// </summary>
    void OnDestroy()
    {
        LevelSelectionCreator.Instance.OnZoomingOutFully -= ZoomingOutFully;
        LevelSelectionCreator.Instance.OnZoomingBackIn -= ZoomingBackIn;
    }

    void ZoomingBackIn()
    {
        if (gameObject.activeInHierarchy)
        {
            // The mirror of ZoomingOutFully: alpha rises with progress, or is set to 1 at once
            // when inactive.
            StartCoroutine(Utility.ProgressOverTime((progress) => SetTransparency(progress), zoomFadeTime));
        }
        else
        {
            SetTransparency(1f);
        }

        ReEnablePTA();

        if (debug)
        {
            Debug.Log("Fading the object back in");
        }
    }

    /// <summary>
    /// Keeps the name log to one line, whether Awake or Reveal runs first.
    /// </summary>
    bool debuggedName = false;

    void DebugName()
    {
        if (debug && !debuggedName)
        {
            Debug.Log("Debugging " + name, this);
            debuggedName = true;
        }
    }

    MapAction action;
    /// <summary>
    /// Visible time accumulated toward nextInterval; it doesn't grow while the object is off screen
    /// or actions are paused.
    /// </summary>
    float timeSinceLastAction = 0.0f;
    float nextInterval = 0.0f;

    void SetNextInterval()
    {
        nextInterval = Random.Range(minInterval, maxInterval);
    }

    /// <summary>
    /// Example: with nextInterval 8.3 the action starts on the first frame the timer exceeds 8.3
    /// visible seconds, then the timer resets and a new wait between minInterval and maxInterval is
    /// drawn. The coroutine runs on this MapObject.
    /// </summary>
    void Update()
    {
        if (action && Extensions2D.InViewport(this.gameObject))
        {
            // With hideActionWhenFullyZoomedOut set, the timer pauses while the map is fully
            // zoomed out.
            if (!hideActionWhenFullyZoomedOut || !LevelSelectionCreator.Instance.FullyZoomedOut)
            {
                timeSinceLastAction += Time.deltaTime;
                if (timeSinceLastAction > nextInterval)
                {
                    timeSinceLastAction = 0.0f;
                    SetNextInterval();
                    StartCoroutine(action.DoAction());
                }
            }
        }
    }

    public bool hideActionWhenFullyZoomedOut = false;
    public bool hideObjectWhenFullyZoomedOut = false;
    public bool overwriteAppearanceInterval = false;
    public float appearanceInterval = 0.0f;

    /// <summary>
    /// An initial call is ignored once Reveal has already marked the object, so explicit reveals
    /// win over setup. Showing activates the object, then fades it in and glides it to
    /// moveToPivotAtStart, or snaps both when immediately is set or a parent is inactive. Hiding
    /// fades out and then deactivates, but deactivates at once on initial calls or when already
    /// inactive in the hierarchy.
    /// </summary>
    public void Reveal(bool value, bool initialCall = false, LevelIcon callingIcon = null, bool immediately = false)
    {
        DebugName();

        if (initialCall && hasBeenRevealedExternally)
        {
            if (debug)
            {
                Debug.Log(name + " has been revealed externally. Ignore initial call!");
            }
            return;
        }

        if (debug)
        {
            Debug.Log("I am revealed: " + value + ", initial call: " + initialCall);
        }

        // Nothing changes when the active state already matches, but a matching true still counts
        // as an external reveal.
        if (value == gameObject.activeSelf)
        {
            if (value)
            {
                hasBeenRevealedExternally = true;
            }

            if (debug)
            {
                Debug.Log("Value equals my active state. Nothing to do here!");
            }
            return;
        }
        else
        {
            if (debug)
            {
                Debug.Log("Setting my active state to " + value);
            }
        }

        if (value)
        {
            gameObject.SetActive(value);
            hasBeenRevealedExternally = true;
            // activeInHierarchy stays false after SetActive(true) when a parent is inactive;
            // coroutines can't run then, so values are set directly.
            if (gameObject.activeInHierarchy && !immediately)
            {
                StartCoroutine(FadeIn());
                if (moveToPivotAtStart)
                {
                    StartCoroutine(Extensions2D.DoMoveToPivot(transform, moveToPivotAtStart, speed, rotationSpeed));
                }
            }
            else
            {
                SetTransparency(1.0f);
                if (moveToPivotAtStart)
                {
                    transform.position = moveToPivotAtStart.transform.position;
                }
            }
        }
        else
        {
            hasBeenRevealedExternally = true;
            if (gameObject.activeInHierarchy && !initialCall)
            {
                StartCoroutine(FadeOut());
            }
            else
            {
                gameObject.SetActive(false);
            }
        }

        // Awake doesn't run on an object that has never been active, so trigger setup is repeated
        // here for hidden objects and initial calls; actionTriggered prevents a second run.
        if (initialCall || !gameObject.activeInHierarchy)
        {
            SetupFinishAndBuyActionOnStart();
        }
    }

    void ApplySharedMaterial()
    {
        if (debug && renderer2D)
        {
            Utility.Log("Applying shared material: " + name + ":" + GetComponent<SpriteRenderer>().color.a + ", " + GetComponent<SpriteRenderer>().material);
        }
        if (renderer2D)
        {
            renderer2D.ApplySharedMaterial();
        }
        Wall wall = GetComponent<Wall>();
        if (wall)
        {
            wall.ApplySharedMaterial();
        }
    }

    /// <summary>
    /// Waits for the fade only so the end can be logged.
    /// </summary>
    IEnumerator FadeIn()
    {
        if (debug)
        {
            Utility.Log("Started fade in coroutine");
        }
        yield return StartCoroutine(Utility.ProgressOverTime((progress) => { SetTransparency(progress); }, fadeInTime));
        if (debug)
        {
            Utility.Log("Finished fade in coroutine");
        }
    }

    IEnumerator FadeOut()
    {
        if (debug)
        {
            Utility.Log("Started fade out coroutine");
        }
        yield return StartCoroutine(Utility.ProgressOverTime((progress) => { SetTransparency(1 - progress); }, fadeInTime));
        if (debug)
        {
            Utility.Log("Finished fade out coroutine");
        }
        // Deactivation waits for the fade, so the object stays visible while its alpha falls.
        gameObject.SetActive(false);
    }

    /// <summary>
    /// What happens when the trigger icon's level is finished or bought; the same class configures
    /// both finishAction and buyAction.
    /// </summary>
    [System.Serializable]
    public class FinishAction
    {
        public LevelIcon trigger;
        public bool fadeOut = true;
        public GameObject effect;
        public GameObject toBeReplaced;
        public GameObject replaceWith;
        public GameObject replacementEffect;
        public GameObject moveToPivot;
        public float moveToDelay = 0.0f;
        public float moveToPivotFadeOutDelay = 2.0f;
        public bool triggerPatrol = false;

        /// <summary>
        /// Set by HandleAction on the first run so the action fires once per object.
        /// </summary>
        [HideInInspector]
        public bool actionTriggered = false;
    }

    /// <summary>
    /// Signature matches the icon's event; it forwards a non-initial call.
    /// </summary>
    void HandleOnLevelFinished()
    {
        HandleOnLevelFinished(false);
        if (debug)
        {
            UnityEngine.Debug.Log("Handle on level finished callback called");
        }
    }

    void HandleOnLevelBought()
    {
        HandleOnLevelBought(false);
        if (debug)
        {
            UnityEngine.Debug.Log("Handle on level bought callback called");
        }
    }

    public FinishAction finishAction;
    public FinishAction buyAction;

    /// <summary>
    /// Reveal(false) here is not an initial call, so an active object fades out. The effect is
    /// spawned only on non-initial calls, so levels already finished at load hide without an
    /// effect.
    /// </summary>
    void FinishAction_FadeOut(FinishAction action, bool initialCall)
    {
        Reveal(false);

        if (gameObject.activeInHierarchy && !initialCall)
        {
            SetActionEffect(action);
        }
    }

    /// <summary>
    /// A move to a pivot stops with its coroutine when the object is disabled, so the object jumps
    /// to the pivot here and is hidden when fadeOut is set.
    /// </summary>
    void OnDisable()
    {
        if (movingToPivot != null)
        {
            transform.position = movingToPivot.moveToPivot.transform.position;
            if (movingToPivot.fadeOut)
            {
                Reveal(false);
            }
        }
    }

    /// <summary>
    /// Runs after Awake on the first enable, so an object enabled while the map is fully zoomed out
    /// drops from Awake's full alpha to invisible.
    /// </summary>
    void OnEnable()
    {
        if (LevelSelectionCreator.Instance.FullyZoomedOut && hideObjectWhenFullyZoomedOut)
        {
            SetTransparency(0.0f);
        }
    }

    /// <summary>
    /// The effect becomes a sibling at this object's local position and rotation and is destroyed
    /// after 7 seconds.
    /// </summary>
    void SetActionEffect(FinishAction action)
    {
        if (action.effect && gameObject.activeInHierarchy)
        {
            if (debug)
            {
                Debug.Log("Create finish action effect");
            }
            var effect = Instantiate(action.effect);
            effect.transform.parent = transform.parent;
            effect.transform.localPosition = transform.localPosition;
            effect.transform.rotation = transform.rotation;
            Destroy(effect, 7f);
        }
    }

    /// <summary>
    /// The action whose pivot move is running, read by OnDisable; null otherwise.
    /// </summary>
    FinishAction movingToPivot = null;

    /// <summary>
    /// Hiding doesn't wait for arrival: with moveToDelay 0 and moveToPivotFadeOutDelay 2, the hide
    /// starts 2 seconds after the move begins, whatever the distance.
    /// </summary>
    IEnumerator DoMoveToPivotAndFadeOut(FinishAction action)
    {
        movingToPivot = action;
        yield return new WaitForSeconds(action.moveToDelay);
        StartCoroutine(Extensions2D.DoMoveToPivot(transform, action.moveToPivot.transform, speed, rotationSpeed));
        yield return new WaitForSeconds(action.moveToPivotFadeOutDelay);
        if (action.fadeOut)
        {
            Reveal(false);
        }
        movingToPivot = null;
    }

    public Transform moveToPivotAtStart = null;
    public bool fadeChildObjects = false;

    void HandleOnLevelBought(bool initialCall)
    {
        HandleAction(buyAction, initialCall);
    }

    void HandleOnLevelFinished(bool initialCall)
    {
        HandleAction(finishAction, initialCall);
    }

    /// <summary>
    /// A pivot move needs an active object for its coroutine, so an inactive one only hides.
    /// Without a pivot, fadeOut goes through FinishAction_FadeOut. Replacement runs in either case.
    /// </summary>
    void HandleAction(FinishAction action, bool initialCall)
    {
        if (action.actionTriggered)
        {
            return;
        }
        action.actionTriggered = true;

        if (action.moveToPivot)
        {
            if (gameObject.activeInHierarchy)
            {
                StartCoroutine(DoMoveToPivotAndFadeOut(action));
            }
            else if (action.fadeOut)
            {
                Reveal(false);
            }
        }
        else if (action.fadeOut)
        {
            FinishAction_FadeOut(action, initialCall);
        }

        if (action.toBeReplaced)
        {
            if (!action.replaceWith)
            {
                Debug.LogError("If you set to be replaced you need to set replace with as well", this);
            }
            else
            {
                var replaceWith = (GameObject)Instantiate(action.replaceWith, action.toBeReplaced.transform.position, action.toBeReplaced.transform.rotation);
                replaceWith.transform.parent = action.toBeReplaced.transform.parent;
                // Assigning transform.parent keeps world scale, so the prefab's local scale is
                // reapplied after parenting.
                replaceWith.transform.localScale = action.replaceWith.transform.localScale;
                if (gameObject.activeInHierarchy)
                {
                    // On an active object the old sprite fades out while every sprite of the clone
                    // fades in; otherwise the old object is destroyed at once.
                    StartCoroutine(action.toBeReplaced.GetComponent<SpriteRenderer>().DoFadeOut(zoomFadeTime));
                    foreach (var spriteRenderer in replaceWith.GetComponentsInChildren<SpriteRenderer>())
                    {
                        StartCoroutine(spriteRenderer.DoFadeIn(zoomFadeTime));
                    }
                }
                else
                {
                    Destroy(action.toBeReplaced);
                }

                if (action.replacementEffect)
                {
                    // The effect sits at toBeReplaced's local position and rotation under its
                    // parent and is destroyed after 5 seconds.
                    var effect = Instantiate(action.replacementEffect);
                    effect.transform.parent = action.toBeReplaced.transform.parent;
                    effect.transform.localPosition = action.toBeReplaced.transform.localPosition;
                    effect.transform.rotation = action.toBeReplaced.transform.rotation;
                    Destroy(effect, 5f);
                }
            }
        }
    }
}
