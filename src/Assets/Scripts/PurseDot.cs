/*
 * Drives a floating dot on the level-selection menu. Each dot drifts at a roughly constant speed
 * under a random force that changes every five seconds, and it is pushed back toward the camera
 * when it leaves the view. When grouping is on, it can be tied to other dots by springs. The live
 * count in MainScript is capped at 30: surplus dots that drift fully offscreen are deactivated
 * into MainScript.reserveDots, and destroying a dot may wake the oldest reserved one. Dots fade
 * in, then switch to static shared materials whose alpha UpdateSharedMaterial ramps when the
 * in-game state flips; FlyToPosition stops the physics and animates the dot to a target.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PurseDot : MonoBehaviour
{
    public AnimationCurve fadeInCurve;
    private bool hasFadedIn;
    private const float fadeInDuration = .6f;
    private const float randomVelocityUpdateInterval = 5.0f;
    private const float fadeDuration = 1;
    private const float randomSpread = 20.0f;
    /// <summary>
    /// int.MinValue marks that the original sorting order has not been captured yet.
    /// </summary>
    private int initialSortingOrder = int.MinValue;

    public Vector3 startDirection;

    public float epsilon = 0.01f;
    public float constantSpeed = 2.0f;
    public float speedRandomization = 1.8f;

    private float birthDate;
    private Vector3 randomForce;
    private float timeSinceLastForceChange;

    private bool fullyFadedIn;
    public bool isGoldDot;

    #region Grouping

    private Rigidbody2D rb2D { get { return GetComponent<Rigidbody2D>(); } }

    /// <summary>
    /// Squared speed above which the back-to-view push adds no force, about 63 units per second.
    /// </summary>
    private const float maxSqrVelocity = 4000.0f;
    /// <summary>
    /// Springs pull linked dots toward this distance and push them apart when closer.
    /// </summary>
    private const float springRestLength = 22.0f;
    private const float springConstant = 9.0f;
    private const float minTimeAliveToConnect = 2.0f;
    /// <summary>
    /// ConnectWith refuses any merge that would give this dot more than this many links.
    /// </summary>
    private const int maxNumberOfSpringConnections = 4;
    private const bool scaleOnFlyingToUnlockPoint = true;
    private const float adaptationSpeed = 2.0f;
    private const float screenBorderMargin = 0.05f;
    private const float farScreenBorderMargin = 0.2f;
    /// <summary>
    /// Above this value of MainScript.instance.globalNumberOfDots, fully offscreen dots are parked
    /// in reserve.
    /// </summary>
    private const int maxNumberOfDots = 30;
    private const float randomizeFactor = 30.0f;
    private const float offscreenAcceleration = 300.0f;

    public float pushFactor = 50.0f;
    /// <summary>
    /// True while parked in MainScript.instance.reserveDots; reserved dots are not counted in
    /// globalNumberOfDots.
    /// </summary>
    private bool inReserve = false;
    /// <summary>
    /// Set by ZoomingBackIn so that the activation it causes skips OnEnable's fade-in and
    /// repositioning.
    /// </summary>
    private bool ignoreOnEnable = false;
    /// <summary>
    /// Shared by every non-gold dot, so one alpha change in UpdateSharedMaterial fades them all
    /// together.
    /// </summary>
    public static Material sharedMaterial;
    public static Material dropSharedMaterial;
    private SpriteRenderer renderer2D;

    public SpriteRenderer drop;

    /// <summary>
    /// Transforms of spring-linked dots; destroyed entries are pruned in UpdateSpringForce.
    /// </summary>
    private List<Transform> connectedDots = new List<Transform>();
    public static bool groupDots = false;

    #endregion Grouping

    #region Flying

    /// <summary>
    /// Cleared by FlyToPosition; while false, FixedUpdate applies no drift, push or spring force.
    /// </summary>
    private bool floatingFree = true;
    public AnimationCurve purchaseFlightCurve;
    public GameObject fadeOutEffect;

    #endregion Flying

    void Awake()
    {
        // birthDate keeps ConnectWith from linking until the dot has lived two seconds.
        birthDate = Time.time;
        // Every dot counts itself live at creation; PutIntoReserve and OnDestroy take it back off.
        MainScript.instance.globalNumberOfDots++;

        // Only dots present on the first frame are scattered; later ones keep their spawn
        // position.
        if (MainScript.instance.IsFirstFrame)
            MoveToRandomPosition();

        renderer2D = GetComponent<SpriteRenderer>();

        // A dot fades in only when it is active outside the game; otherwise it is shown at once on
        // the shared material.
        if (gameObject.activeInHierarchy && !MainScript.instance.InGame && !hasFadedIn)
        {
            hasFadedIn = true;
            StartCoroutine(FadeIn());
        }
        else
        {
            fullyFadedIn = true;
            ApplySharedMaterial();
        }

        LevelIcon.OnFlashRed += HandleOnLevelIconFlashRed;
    }

    void HandleOnLevelIconFlashRed(bool value)
    {
        // The original order is captured once, before the first override, so that a false value
        // can restore it.
        if (initialSortingOrder == int.MinValue) {
            initialSortingOrder = renderer2D.sortingOrder;
        }

        // While a level icon flashes red, the dot is drawn on the foreground layer at order 10.
        renderer2D.sortingOrder = value ? 10 : initialSortingOrder;
        renderer2D.sortingLayerName = value ? SortingLayers.Foreground : SortingLayers.Default;
    }

    IEnumerator FadeIn()
    {
        // The drop fades alongside the body, and only the body's fade is awaited before the shared
        // material is applied.
        StartCoroutine(drop.DoFadeIn(fadeInDuration, false, fadeInCurve));
        yield return StartCoroutine(renderer2D.DoFadeIn(fadeInDuration, false, fadeInCurve));
        fullyFadedIn = true;

        ApplySharedMaterial();
    }

    void Start()
    {
        // applyOffset also shifts the dot by the same vector as the force.
        ApplyInitialForce(applyOffset: true);

        // The dot hides while in game and shows again outside it; see ShowReverse.
        MainScript.instance.OnInGameStateChanged += ShowReverse;

        transform.parent = LevelSelectionCreator.Instance.menu.transform;
        // Example: with 2.0 and randomization 1.8, each dot gets a target speed between 0.2 and
        // 3.8.
        constantSpeed += Random.Range(-speedRandomization, speedRandomization);

        LevelSelectionCreator.Instance.OnZoomingOutFully += ZoomingOutFully;
        LevelSelectionCreator.Instance.OnZoomingBackIn += ZoomingBackIn;
    }

    void OnDestroy()
    {
        // Every subscription made in Awake and Start is undone so a destroyed dot receives no
        // callbacks.
        LevelSelectionCreator.Instance.OnZoomingOutFully -= ZoomingOutFully;
        LevelSelectionCreator.Instance.OnZoomingBackIn -= ZoomingBackIn;

        MainScript.instance.OnInGameStateChanged -= ShowReverse;

        LevelIcon.OnFlashRed -= HandleOnLevelIconFlashRed;

        // A reserved dot was already subtracted from the live count in PutIntoReserve, so it is
        // only taken off the list.
        if (inReserve)
            MainScript.instance.reserveDots.Remove(this);
        else
            MainScript.instance.globalNumberOfDots--;
        // A freed live slot lets the oldest reserved dot back in.
        WakeFromReserve();
    }

    void PutIntoReserve()
    {
        // Deactivating stops FixedUpdate, so the dot stays parked until WakeFromReserve
        // reactivates it.
        inReserve = true;
        MainScript.instance.reserveDots.Add(this);
        gameObject.SetActive(false);
        MainScript.instance.globalNumberOfDots--;
    }

    void WakeFromReserve()
    {
        // The first reserved dot is woken (first in, first out); its OnEnable may then move it to
        // a random position.
        if (MainScript.instance.globalNumberOfDots < maxNumberOfDots && MainScript.instance.reserveDots.Count > 0)
        {
            MainScript.instance.reserveDots[0].gameObject.SetActive(true);
            MainScript.instance.globalNumberOfDots++;
            // This clears the flag on the woken dot, not on this one.
            MainScript.instance.reserveDots[0].inReserve = false;
            MainScript.instance.reserveDots.RemoveAt(0);
        }
    }

    void ZoomingOutFully()
    {
        // Coroutines cannot start on an inactive object, so inactive dots skip the fade.
        if (gameObject.activeInHierarchy)
            StartCoroutine(renderer2D.DoFadeOut(fadeDuration));
    }

    void ZoomingBackIn()
    {
        // Reserved dots stay hidden when the view zooms back in.
        if (inReserve)
            return;

        // Keeps the SetActive below from running OnEnable's fade-in or repositioning.
        ignoreOnEnable = true;

        gameObject.SetActive(true);

        // The dot stays inactive in the hierarchy if a parent is inactive; in that case it is made
        // opaque at once instead of fading.
        if (gameObject.activeInHierarchy)
            StartCoroutine(renderer2D.DoFadeIn(fadeDuration));
        else
            renderer2D.SetTransparency(1.0f);
    }

    void ApplySharedMaterial()
    {
        // Gold dots keep their own material, so the shared alpha fade never touches them.
        if (isGoldDot)
        {
            return;
        }
        // The first dot to get here copies its own materials into the shared ones, and later dots
        // reuse them; Unity's bool test also treats a destroyed material as missing.
        if (!sharedMaterial)
        {
            sharedMaterial = new Material(renderer2D.sharedMaterial);
            sharedMaterial.SetAlpha(1.0f);
        }
        renderer2D.sharedMaterial = sharedMaterial;

        if (!dropSharedMaterial)
        {
            dropSharedMaterial = new Material(drop.sharedMaterial);
            dropSharedMaterial.SetAlpha(1.0f);
        }
        drop.sharedMaterial = dropSharedMaterial;
    }

    static float targetMaterialOpacity = 1;
    static float currentMaterialOpacity = 1;

    /// <summary>
    /// Each call moves the shared opacity one frame's step toward its target. Example: with
    /// fadeDuration 1 at 60 fps each step is 1/60, so a full fade takes about one second.
    /// </summary>
    public static void UpdateSharedMaterial()
    {
        if (!sharedMaterial || !dropSharedMaterial)
        {
            return;
        }

        if (targetMaterialOpacity > currentMaterialOpacity)
        {
            currentMaterialOpacity += Time.deltaTime/fadeDuration;
            currentMaterialOpacity = Mathf.Min(currentMaterialOpacity, targetMaterialOpacity);
        }
        else if (targetMaterialOpacity < currentMaterialOpacity)
        {
            currentMaterialOpacity -= Time.deltaTime / fadeDuration;
            currentMaterialOpacity = Mathf.Max(currentMaterialOpacity, targetMaterialOpacity);
        }
        else
        {
            // Already at the target, so the material writes are skipped.
            return;
        }

        // The linear progress is shaped by the global fade curve, and the result is applied to
        // both materials.
        float alpha = Globals.instance.purseDotFadeCurve.Evaluate(currentMaterialOpacity);
        sharedMaterial.SetAlpha(alpha);
        dropSharedMaterial.SetAlpha(alpha);
    }

    void ShowReverse(bool value)
    {
        // A true value means entering the game: every dot hides and the shared alpha heads to
        // zero. Reserved dots stay hidden either way.
        gameObject.SetActive(!value && !inReserve);
        if (!value)
        {
            targetMaterialOpacity = 1.0f;
        }
        else
        {
            targetMaterialOpacity = 0.0f;
        }
    }

    void OnEnable()
    {
        // Consumes the one-shot flag set by ZoomingBackIn.
        if (ignoreOnEnable)
        {
            ignoreOnEnable = false;
            return;
        }

        if (!MainScript.instance.InGame)
        {
            // OnDisable resets hasFadedIn for a dot disabled mid-fade, so the fade-in restarts
            // here.
            if (!hasFadedIn)
            {
                hasFadedIn = true;
                StartCoroutine(FadeIn());
            }
            else if (fullyFadedIn)
                MoveToRandomPosition();
        }
    }

    void OnDisable()
    {
        // Lets an interrupted fade-in start again on the next enable.
        if (!fullyFadedIn)
            hasFadedIn = false;
    }

    void MoveToRandomPosition()
    {
        // Each axis is centred on 0.5 with spread 20, giving viewport values from -9.5 to 10.5.
        // Only about one value in twenty falls within the visible 0 to 1, so most dots start
        // outside the view.
        Vector2 zeroToOne = new Vector2(Random.Range(-0.5f, 0.5f), Random.Range(-0.5f, 0.5f)) * randomSpread + new Vector2(0.5f, 0.5f);
        Vector2 newPos = MainScript.instance.mainCam.ViewportToWorldPoint(zeroToOne);

        transform.position = newPos;
    }

    void ApplyInitialForce(bool applyOffset = false)
    {
        // A random vector inside the unit circle plus the unit start direction, so its length is
        // at most 2; a zero startDirection leaves only the random part.
        Vector3 f = Random.insideUnitCircle + (Vector2)startDirection.normalized;
        GetComponent<Rigidbody2D>().AddForce(f);
        if (applyOffset)
            transform.Translate(f);
    }

    #region Grouping

    void OnCollisionEnter2D(Collision2D other)
    {
        // Links form only on contact with an object tagged CollectableDot while grouping is on.
        if (other.gameObject.tag == Tags.CollectableDot && groupDots)
            ConnectWith(other.transform);
    }

    void UpdateSpringForce()
    {
        // Destroyed dots are pruned first; Unity's == null also catches destroyed objects.
        connectedDots.RemoveAll(o => o == null);

        if (!floatingFree)
            return;

        foreach (var dot in connectedDots)
        {
            if (dot)
            {
                // Hooke's law along the line between the dots. Example: at distance 25 the
                // displacement is 3, giving a force of 27 toward the other dot; at distance 20 it
                // is -2, pushing away.
                var dir = dot.position - transform.position;
                var displacement = dir.magnitude - springRestLength;

                rb2D.AddForce(dir.normalized * displacement * springConstant);
            }
        }
    }

    void ConnectWith(Transform other)
    {
        if (connectedDots.Contains(other))
            return;

        // Dots younger than two seconds do not connect.
        if (Time.time - birthDate < minTimeAliveToConnect)
            return;

        PurseDot otherPurseDot = other.GetComponent<PurseDot>();

        // Gathers the other dot plus its links that are neither here already nor this dot itself.
        var additionalItemsToAdd = new List<Transform>();

        additionalItemsToAdd.Add(other);
        foreach (var item in otherPurseDot.connectedDots)
        {
            if (!connectedDots.Contains(item) && item != transform)
                additionalItemsToAdd.Add(item);
        }

        var sumNumberOfItems = connectedDots.Count + additionalItemsToAdd.Count;

        // The whole merge is refused rather than made in part. Example: 2 existing links plus the
        // other dot and 3 new links of its own make 6, more than 4, so nothing changes.
        if (sumNumberOfItems > maxNumberOfSpringConnections)
            return;

        // Each existing partner links only to the new dot, without ConnectWith's checks.
        foreach (var item in connectedDots)
        {
            item.GetComponent<PurseDot>().ConnectWithoutQuestion(other);
        }

        connectedDots.AddRange(additionalItemsToAdd);
    }

    void ConnectWithoutQuestion(Transform other)
    {
        connectedDots.Add(other);
    }

    #endregion Grouping

    #region Flying

    public void FlyToPosition(GameObject target, Vector3 localScale, float duration, bool fadeOutAfterAnimation = false)
    {
        // The target and start positions are captured once, so the flight ends where the target
        // was at this call.
        var localPosition = target.transform.GetMenuPosition();
        var positionAtFlyStart = transform.localPosition;
        var scaleAtFlyStart = transform.localScale;

        // Turning off the floating behaviour, the collider and the velocity leaves the coroutine
        // as the dot's only source of movement.
        floatingFree = false;
        GetComponent<Collider2D>().enabled = false;
        GetComponent<Rigidbody2D>().velocity = Vector2.zero;

        StartCoroutine(Utility.ProgressOverTime(
            progress => {

                // The curve shapes the progress; Vector3.Lerp clamps it, so curve values outside 0
                // to 1 stop at the ends.
                progress = purchaseFlightCurve.Evaluate(progress);

                transform.localPosition = Vector3.Lerp(
                positionAtFlyStart,
                localPosition,
                progress);

                transform.localScale = Vector3.Lerp(
                    scaleAtFlyStart,
                    localScale,
                    progress);
            },
            duration,
            afterUpdate: () =>
            {
                // With fadeOutAfterAnimation set, a sound plays and an effect is placed at the
                // dot's local position. The dot, its drop and the target's sprite then fade over
                // half a second.
                if (fadeOutAfterAnimation)
                {
                    AudioManager.instance.PlaySound(SoundEvents.individualDotPurchase);
                    GameObject effect = (GameObject)Instantiate(fadeOutEffect);
                    effect.transform.parent = transform.parent;
                    Utility.Log("Creating effect");
                    effect.transform.localPosition = transform.localPosition;
                    Destroy(effect, 3.0f);

                    StartCoroutine(renderer2D.DoFadeOut(0.5f, false, true, false));
                    StartCoroutine(drop.DoFadeOut(0.5f, false, true, false));
                    StartCoroutine(target.GetComponent<SpriteRenderer>().DoFadeOut(0.5f, false, true, false));
                }
            }, 
            lerpSpeed: 100.0f));
    }

    #endregion Flying

    void SetConstantVelocity()
    {
        //if constant speed is larger than 0, slowly transform to keep that speed
        if (rb2D.velocity.sqrMagnitude < epsilon)
        {
            // A nearly stopped dot gets a fresh kick; here epsilon is compared with the squared
            // speed.
            ApplyInitialForce();
        }

        // The random force is rescaled by frame time; UpdateRandomForce replaces it every five
        // seconds.
        rb2D.AddForce(randomForce * Time.deltaTime * 1000.0f);

        // Ratio of target speed to actual speed, where the 0.1 floor avoids dividing by zero.
        // Example: a target of 2 at speed 4 gives 0.5, and the velocity eases toward half its
        // value at 2 × deltaTime per step.
        var targetSpeedFactor = constantSpeed / (Mathf.Max(0.1f, rb2D.velocity.magnitude));

        if (Mathf.Abs(targetSpeedFactor - 1.0f) > epsilon)
        {
            Vector2 targetVelocity = rb2D.velocity * targetSpeedFactor;
            rb2D.velocity = Vector2.Lerp(rb2D.velocity, targetVelocity, adaptationSpeed * Time.deltaTime);
        }
    }

    void UpdateRandomForce()
    {
        if (Time.time - timeSinceLastForceChange > randomVelocityUpdateInterval)
        {
            randomForce = Random.insideUnitCircle;
            timeSinceLastForceChange = Time.time;
        }
    }

    void FixedUpdate()
    {

        // A flying dot is moved only by FlyToPosition's coroutine.
        if (!floatingFree)
            return;

        if(InViewport())
            SetConstantVelocity();

        // No out-of-view pushing or reserving happens while the menu is zooming.
        if (LevelSelectionCreator.Instance.IsZooming == LevelSelectionCreator.Zooming.None)
            ApplyForceIfOutsideView();

        UpdateRandomForce();

        if (groupDots)
            UpdateSpringForce();
    }

    void ApplyForceIfOutsideView()
    {
        if (!InViewport()) {
            // if there is no point to visualise, we simply put it to reserve
            if (MainScript.instance.globalNumberOfDots > maxNumberOfDots)
            {
                // Over the cap, an out-of-view dot is left alone until it is fully offscreen, then
                // parked.
                if (CompletelyOffscreen())
                    PutIntoReserve();
            }
            else
            {
                // The main camera's position serves as the centre of the view.
                Vector3 dirTowardsCenterInWorld = ((Vector2)UnityEngine.Camera.main.transform.position - (Vector2)transform.position).normalized;
                // The collider stays off while the dot returns; it is re-enabled once the dot is
                // back in the viewport.
                GetComponent<Collider2D>().enabled = false;

                if (rb2D.velocity.sqrMagnitude < maxSqrVelocity) {
                    // Example: pushFactor 50 at deltaTime 0.02 gives a force of 2500 toward the
                    // centre.
                    rb2D.AddForce(new Vector2(dirTowardsCenterInWorld.x, dirTowardsCenterInWorld.y) * pushFactor / Time.deltaTime);
                }

                // Fully offscreen dots are also moved straight toward the centre, and far-off ones
                // are shifted sideways by a random factor of up to ±30.
                if (CompletelyOffscreen()) {
                    Vector2 off = new Vector2(dirTowardsCenterInWorld.x, dirTowardsCenterInWorld.y);
                    Vector2 perpendicular = new Vector2(-off.y, off.x);
                    transform.Translate(off * offscreenAcceleration * pushFactor * Time.deltaTime);
                    if (FarOffScreen()) {
                        transform.Translate(perpendicular * offscreenAcceleration * Time.deltaTime * UnityEngine.Random.Range(-randomizeFactor,randomizeFactor));
                    }
                }
            }
        } else {
            GetComponent<Collider2D>().enabled = true;
        }
    }

    bool InViewport()
    {
        Vector3 viewPos = Camera.main.WorldToViewportPoint(transform.position);

        // Inside means at least 5% in from every viewport edge, for example x between 0.05 and
        // 0.95.
        return viewPos.x >= screenBorderMargin && viewPos.x <= 1.0f - screenBorderMargin && viewPos.y >= screenBorderMargin && viewPos.y <= 1.0f - screenBorderMargin;
    }

    bool FarOffScreen()
    {
        Vector3 viewPos = Camera.main.WorldToViewportPoint(transform.position);

        // More than 20% beyond any edge, for example x below -0.2 or above 1.2.
        return viewPos.x < -farScreenBorderMargin || viewPos.x > 1.0f + farScreenBorderMargin || viewPos.y < -farScreenBorderMargin || viewPos.y > 1.0f + farScreenBorderMargin;
    }

    bool CompletelyOffscreen()
    {
        Vector3 viewPos = Camera.main.WorldToViewportPoint(transform.position);

        // More than 5% beyond any edge; a dot between this band and InViewport's is partly
        // visible.
        return viewPos.x < -screenBorderMargin || viewPos.x > 1.0f + screenBorderMargin || viewPos.y < -screenBorderMargin || viewPos.y > 1.0f + screenBorderMargin;
    }
}
