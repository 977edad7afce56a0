/*
 * Controls when a level object appears and becomes active. TriggerSpawn moves it between Inactive
 * and Active, waiting first for a named Condition if one is set, and can delay the change and fade
 * the object in. Spawn then switches the other components, renderer, colliders and child particle
 * systems and raises OnSpawn. Awake caches components, puts the object into an initial state,
 * records the base glow and size, and links compound children to this object. Update applies the
 * renderBehaviour styling: ghost pulsing, glow, size and shake pulsing, fading on pause, and the
 * red tint for iAmTheKiller.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Spriter2UnityDX;
using System.Linq;

[RequireComponent(typeof(SpriteRenderer))]
public class SpawnBehaviour : MonoBehaviour
{
    /// <summary>
    /// Awake moves the state from None to Inactive if no earlier call has changed it.
    /// </summary>
    public enum Spawned { None, Inactive, Active }

    // styling
    public SpawnBehaviour.RenderBehaviour renderBehaviour;

    #region renderbehaviour

    /// <summary>
    /// Styling set in the inspector. The hidden minGlow and minSize stay at -1 until SetMinGlow
    /// fills them from the material and scale in Awake.
    /// </summary>
    [System.Serializable]
    public class RenderBehaviour
    {
        public bool pulsateTransparency = false;
        public float pulsateOffset = 0f;
        /// <summary>
        /// Can't be combined with pulsateTransparency; both write ghostMultiplicator, and
        /// OnValidate logs an error if both are enabled.
        /// </summary>
        public bool pulsateOnOff = false;

        /// <summary>
        /// Receives multiplicator 1 - ghostMultiplicator, so it shows exactly while the object is
        /// pulsed off.
        /// </summary>
        public ParentTransparencyAdopter offPta;
        public AdaptParticlesToGameSpeed postBurnParticles;

        public bool pulsatingGlow = false;
        public bool shakeOnGlow = false;
        public bool changeSizeOnGlow = false;

        public float pulsateTransparencySpeed = 3f;
        public float postBurnDuration = 0.3f;
        public float minTransparency = 0.1f;

        [HideInInspector]
        public float minGlow = -1f;

        public float maxGlow = 0.8f;
        public float glowSpeed = 1f;

        [HideInInspector]
        public float glowSpeedMultiplicator = 1f;

        [HideInInspector]
        public bool glowActivated = true;

        public float shakeSpeed = 1.3f;
        public float shakeAngle = 5f;

        [HideInInspector]
        public float minSize = -1f;

        public float maxSize = 1.2f;
    }

    #endregion

    public ScreenDependency deviceRequirement;

    public bool hideOnTVOS;

    private bool minGlowSet = false;
    private bool shaderIsResetting = false;
    private float initialResetScale;
    private float initialResetGlow;

    /// <summary>
    /// Turning glow off starts an eased return to the base glow and size, but only when glow was
    /// on, the base values exist and no reset is already running. glowActivated is updated in every
    /// case, and Update uses it to stop the pulse.
    /// </summary>
    public void SetGlow(bool value)
    {
        if (!value && renderBehaviour.glowActivated && minGlowSet && !shaderIsResetting)
        {
            StartCoroutine(DoResetGlow());
        }

        renderBehaviour.glowActivated = value;
    }

    /// <summary>
    /// Lerps from the values captured when the reset started toward minGlow and minSize. Example: a
    /// start glow of 0.8, a minimum of 0.2 and factor 0.5 give 0.5.
    /// </summary>
    private void ResetGlow(float factor)
    {
        ShaderGlowStrength = Mathf.Lerp(initialResetGlow, renderBehaviour.minGlow, factor);

        if (renderBehaviour.changeSizeOnGlow)
        {
            Scale(Mathf.Lerp(initialResetScale, renderBehaviour.minSize, factor));
        }
    }

    private IEnumerator DoResetGlow()
    {
        shaderIsResetting = true;
        // Captured before the first yield, so the reset starts from wherever the pulse left off;
        // shaderIsResetting blocks a second reset until this one ends.
        initialResetGlow = ShaderGlowStrength;
        initialResetScale = transform.localScale.x;
        yield return StartCoroutine(Utility.ProgressOverTime(ResetGlow, 0.5f));
        shaderIsResetting = false;
    }

    private void Scale(float value)
    {
        transform.localScale = Utility.SingleValue(value);
    }

    public enum activeStates { OnStart, WhenSpawned }
    public activeStates activeOnStart;

    #region TransparencyMultiplicators

    /// <summary>
    /// The inspector multiplier times the ghost pulse factor; it scales the transparency written by
    /// SetTransparency and FadeOnPause.
    /// </summary>
    private float TransparencyMultiplicators
    {
        get
        {
            return transparencyMultiplicator * ghostMultiplicator;
        }
    }
    #endregion

    #region SetTransparency

    private void SetTransparency(float value)
    {
        if (renderer2D)
        {
            renderer2D.SetTransparency(value * TransparencyMultiplicators);
        }
        else
        {
            gameObject.SetTransparency(value * TransparencyMultiplicators);
        }
    }
    #endregion

    #region OnDrawGizmos

    void OnDrawGizmos()
    {
        if (deviceRequirement != ScreenDependency.None)
        {
            Color oldColor = Gizmos.color;
            Gizmos.color = Color.red;
            Gizmos.DrawWireSphere(transform.position, transform.localScale.x);
            Gizmos.color = oldColor;
        }
    }

    #endregion

    private IEnumerator DoActivatePostBurnEffect(bool value)
    {
        // The delay works in both directions. Example: when the object switches off, the post-burn
        // particles keep emitting for postBurnDuration (0.3 s by default) before stopping.
        yield return new WaitForSeconds(renderBehaviour.postBurnDuration);
        renderBehaviour.postBurnParticles.speedEmission = value ? 1 : 0;
    }


    public Sprite outline;

    [HideInInspector]
    public Sprite originalSprite;

    public float spawnDelay;

    /// <summary>
    /// Stays 1 unless pulsing is on: on-off pulsing sets it to 0 or 1, and smooth pulsing sets it
    /// between minTransparency and 1.
    /// </summary>
    private float ghostMultiplicator = 1f;
    /// <summary>
    /// Starting at -1 makes the first on-off frame count as a change, so the colliders get set.
    /// </summary>
    private float lastGhostMultiplicator = -1f;

    #region Update

    private void Update()
    {
        // pulsate On off 
        if (renderBehaviour.pulsateOnOff && spawned == Spawned.Active)
        {
            ghostTime += MainScript.instance.CurrentDeltaTime;
            // The sine is mapped to 0..1, and values below 0.5 count as off. With speed 3, the
            // object is visible for about half of each 2π/3 ≈ 2.09 s period of game time.
            float factor = Mathf.Lerp(0f, 1f, Mathf.Sin((ghostTime + renderBehaviour.pulsateOffset) * renderBehaviour.pulsateTransparencySpeed) * 0.5f + 0.5f);
            ghostMultiplicator = (factor < 0.5f) ? 0 : 1;


            if (ghostMultiplicator != lastGhostMultiplicator)
            {
                if (ghostMultiplicator == 0)
                {
                    SetColliders(false); // disable colliders so that the enemy doesnt kill the player when invisible 
                    if (renderBehaviour.postBurnParticles)
                    {
                        StartCoroutine(DoActivatePostBurnEffect(false));
                    }
                }
                else if (ghostMultiplicator == 1)
                {
                    SetColliders(true);
                    if (renderBehaviour.postBurnParticles)
                    {
                        StartCoroutine(DoActivatePostBurnEffect(true));
                    }
                }
            }

            if (renderBehaviour.offPta)
            {
                renderBehaviour.offPta.multiplicator = 1f - ghostMultiplicator;
            }
            lastGhostMultiplicator = ghostMultiplicator;
        }


        // Normal objects fade with the pause state unless DelayActivation is fading them in. The
        // killer is held opaque instead and tinted from originalColor toward deathRedColor.
        if (!iAmTheKiller)
        {
            if (!isFadingIn)
            {
                FadeOnPause();
            }
        }
        else
        {
            // redStart 0 means the tint has not started. Progress uses Time.time, not game time;
            // example: with turningRedSpeed 3, the factor is 0.5 after 1.5 s.
            if (redStart == 0f)
            {
                redStart = Time.time;
            }

            renderer2D.SetTransparency(1f);
            Color currentColor = Globals.instance.deathRedColor;
            float factor = (Time.time - redStart) / turningRedSpeed;
            // Uses the private material copy, so the red tint doesn't reach objects that share the
            // material.
            renderer2D.material = InstanceMaterial;
            renderer2D.TurnToColor(originalColor, currentColor, factor);
        }

        // Without an outline sprite, a deactivated object is forced to transparency 0 on every
        // frame, after any fading.
        if (!isRendering)
        {
            SetTransparency(0f);
        }

        if (renderer2D.enabled)
        {
            if (renderBehaviour.pulsatingGlow && renderBehaviour.glowActivated)
            {
                glowTime += DeltaGlow;
                // -cos(x)*0.5+0.5 is a function with a range from 0 to 1  (an S, inverted 1 and starting at a different time) [sin would also work]
                float factor = -Mathf.Cos(glowTime) * 0.5f + 0.5f;

                // Example: glowTime π gives factor 1, so the glow is at maxGlow; one full
                // min-max-min cycle takes 2π of glowTime.
                float currentGlow = Mathf.Lerp(renderBehaviour.minGlow, renderBehaviour.maxGlow, factor);
                ShaderGlowStrength = currentGlow;

                if (renderBehaviour.changeSizeOnGlow)
                {
                    float currentSize = Mathf.Lerp(renderBehaviour.minSize, renderBehaviour.maxSize, factor);
                    Scale(currentSize);
                }

                if (renderBehaviour.shakeOnGlow)
                {
                    // Swings between -shakeAngle and +shakeAngle around the rotation captured in
                    // Awake. With shakeSpeed 1.3 the period is 2π/39 ≈ 0.16 s of game time.
                    float currentAngle = Mathf.Lerp(-renderBehaviour.shakeAngle, renderBehaviour.shakeAngle, Mathf.Cos(renderBehaviour.shakeSpeed * 30f * MainScript.instance.CurrentGameTime) * 0.5f + 0.5f);
                    Shake(currentAngle);
                }
            }

            // pulsate transparency
            if (renderBehaviour.pulsateTransparency)
            {
                ghostTime += MainScript.instance.CurrentDeltaTime;
                float factor = Mathf.Sin((ghostTime + renderBehaviour.pulsateOffset) * renderBehaviour.pulsateTransparencySpeed) * 0.5f + 0.5f;
                // Example: minTransparency 0.1 and factor 0.5 give 0.55. FadeOnPause already ran
                // earlier in this Update, so the new value takes effect on the next frame.
                ghostMultiplicator = Mathf.Lerp(renderBehaviour.minTransparency, 1f, factor);
            }
        }
    }
    #endregion

    private void Shake(float angle)
    {
        transform.localRotation = Quaternion.Euler(new Vector3(0f, 0f, initialRotation + angle));
    }

    private void OnValidate()
    {
        if (renderBehaviour.pulsateTransparency && renderBehaviour.pulsateOnOff)
        {
            Utility.LogError("You cannot enable pulsate transparency and pulsate on off at the same time");
        }
    }

    /// <summary>
    /// Reads from sharedMaterial but writes through material, which gives the renderer its own
    /// instance on the first write; after that, both read and write that instance.
    /// </summary>
    private float ShaderGlowStrength
    {
        get
        {
            return renderer2D.sharedMaterial.GetFloat("_GlowStrength");
        }
        set
        {
            renderer2D.material.SetFloat("_GlowStrength", value);
        }
    }

    bool glowProcedureStarted = false;

    /// <summary>
    /// Ignored while an earlier glow is still running. During the glow the renderer uses
    /// InstanceMaterial, and afterwards it returns to the shared material found by name.
    /// </summary>
    public void GlowOnce(AnimationCurve curve, float duration)
    {
        if (!glowProcedureStarted)
        {
            StartCoroutine(DoGlow(curve, duration));
        }
    }

    IEnumerator DoGlow(AnimationCurve curve, float duration)
    {
        glowProcedureStarted = true;

        renderer2D.material = InstanceMaterial;

        yield return StartCoroutine(renderer2D.Glow(duration, curve, true));

        renderer2D.material = SharedMaterial;
        glowProcedureStarted = false;
    }

    // glow speed scaling with game speed causes the strengh change to stop while the game is paused

    private float DeltaGlow
    {
        get
        {
            return MainScript.instance.CurrentDeltaTime * renderBehaviour.glowSpeed * renderBehaviour.glowSpeedMultiplicator;
        }
    }

    private float ghostTime;


    #region IAmTheKiller

    private bool _iAmTheKiller = false;

    /// <summary>
    /// Setting true for the first time also sets the parent's property, which continues upward, and
    /// for a compound enemy sets the backing field of every SpawnBehaviour in children directly,
    /// without recursion. Setting false affects only this object.
    /// </summary>
    public bool iAmTheKiller
    {
        get
        {
            return _iAmTheKiller;
        }
        set
        {
            if (value && !_iAmTheKiller)
            {
                if (parent)
                {
                    parent.iAmTheKiller = true;
                }
            }

            if (value && compoundEnemy && !_iAmTheKiller)
            {
                foreach (SpawnBehaviour child in children)
                {
                    child._iAmTheKiller = true;
                }
            }

            _iAmTheKiller = value;
        }
    }
    #endregion

    private void TileAccordingToScale()
    {
        GetComponent<Renderer>().material.mainTextureScale = new Vector2(4f, 1f);
    }

    float glowTime;
    float birthDelay = 0f;
    [HideInInspector]
    public bool isActive = false;

    private SpawnBehaviour parent;

    private SpriteRenderer renderer2D;
    public bool tileAccordingToScale = false;
    private Material _instanceMaterial;
    private string sharedMaterialName;
    private Wall wall;
    private Collider2D collider2D;

    public bool compoundEnemy;
    public SpawnBehaviour[] listOfInactiveChildren;

    private List<SpawnBehaviour> children;

    private ParticleSystem[] childParticleSystems;

    [HideInInspector]
    public Color originalColor;

    /// <summary>
    /// Copies the renderer's current material once, on first use, and reuses that copy for the red
    /// tint and GlowOnce.
    /// </summary>
    public Material InstanceMaterial
    {
        get
        {
            if (!_instanceMaterial)
            {
                _instanceMaterial = new Material(renderer2D.material);
            }

            return _instanceMaterial;
        }
    }

    /// <summary>
    /// Finds the material by the name recorded in Awake after ApplySharedMaterial; DoGlow uses it
    /// to restore the renderer.
    /// </summary>
    private Material SharedMaterial
    {
        get
        {
            return Extensions2D.sharedMaterials[sharedMaterialName];
        }
    }


    private Animator animator2D;

    #region awake and start

    /// <summary>
    /// Order matters. The renderer, shared material name, originalSprite and birthDelay must be set
    /// before TriggerSpawn, which reaches SetRendererActive and DelayActivation. SetMinGlow reads
    /// the material after the initial spawn.
    /// </summary>
    private void Awake()
    {
        collider2D = GetComponent<Collider2D>();
        initialRotation = transform.localRotation.eulerAngles.z;

        if (renderBehaviour.postBurnParticles)
        {
            // Post-burn particles start silent until an on-off transition to visible turns them
            // on.
            renderBehaviour.postBurnParticles.speedEmission = 0f;
        }

        wall = GetComponent<Wall>();

        if (tileAccordingToScale)
        {
            TileAccordingToScale();
        }

        renderer2D = GetComponent<SpriteRenderer>();
        renderer2D.ApplySharedMaterial();

        sharedMaterialName = renderer2D.sharedMaterial.name;
        animator2D = GetComponent<Animator>();

        // only check for particle systems on children if the gameobject isn't a particle system
        if (triggerChildren)
        {
            childParticleSystems = gameObject.GetComponentsInChildren<ParticleSystem>();
        }

        // Total time from the trigger to full activation. Example: spawnDelay 1 and fadeInDuration
        // 0.5 give 1.5. A value of 0 makes TriggerSpawn activate at once, without a coroutine.
        birthDelay = spawnDelay + fadeInDuration;

        if (originalSprite == null)
        {
            if (renderer2D)
            {
                originalSprite = renderer2D.sprite;
            }

            if (GetComponent<Renderer>().sharedMaterial.HasProperty("_Color"))
            {
                originalColor = GetComponent<Renderer>().sharedMaterial.color;
            }
            else
            {
                originalColor = Color.white;
            }
        }

        if (spawned == Spawned.None)
        {
            TriggerSpawn(false, true);
        }

        // Objects set to OnStart activate right away, but with a nonzero birthDelay they still go
        // through DelayActivation, and they never play the trigger sound.
        if (activeOnStart == activeStates.OnStart)
        {
            TriggerSpawn(true, false);
        }

        SetMinGlow();

        // GetComponentsInChildren skips inactive objects, so listOfInactiveChildren adds those.
        // Each collected SpawnBehaviour gets this object as parent, which iAmTheKiller uses.
        if (compoundEnemy)
        {
            children = new List<SpawnBehaviour>();

            foreach (SpawnBehaviour child in GetComponentsInChildren<SpawnBehaviour>())
            {
                if (child != this)
                {
                    child.parent = this;
                    children.Add(child);
                }
            }

            foreach (SpawnBehaviour child in listOfInactiveChildren)
            {
                if (child != this)
                {
                    child.parent = this;
                    children.Add(child);
                }
            }
        }
    }

    /// <summary>
    /// The material's current glow strength and the x scale become the pulse minimum and the reset
    /// target. Without a _GlowStrength property, pulsing glow is turned off and minGlowSet stays
    /// false, so SetGlow never starts a reset.
    /// </summary>
    private void SetMinGlow()
    {
        if (renderer2D.sharedMaterial.HasProperty("_GlowStrength"))
        {
            renderBehaviour.minGlow = renderer2D.sharedMaterial.GetFloat("_GlowStrength");
            minGlowSet = true;
            renderBehaviour.minSize = transform.localScale.x; // assuming u locked scale
        }
        else // if the shader doesnt have a glow prop, disable changing glow
        {
            renderBehaviour.pulsatingGlow = false;
        }
    }
    #endregion
    #region ToggleChildParticleSystems

    /// <summary>
    /// Switches whole emission modules on the particle systems cached in Awake. The cache is null
    /// when triggerChildren was off, so nothing happens, and showParticleEffects false keeps them
    /// off even during activation.
    /// </summary>
    protected void ToggleChildParticleSystems(bool value)
    {
        if (childParticleSystems == null)
        {
            return;
        }
        foreach (ParticleSystem childPS in childParticleSystems)
        {
            if (childPS)
            {
                var emissionModule = childPS.emission; // here we just enable/ disable the entire module, par system shouldn't do anything anyways when it's disabled
                emissionModule.enabled = value && showParticleEffects; // because emission rate probably doesnt propagate too well

            }
        }
    }
    #endregion

    /// <summary>
    /// With triggerChildren set, also switches every collider in the children;
    /// GetComponentsInChildren includes this object's own collider as well.
    /// </summary>
    private void SetColliders(bool value)
    {
        if (collider2D)
        {
            collider2D.enabled = value;
        }

        if ((triggerChildren))
        {
            foreach (Collider2D child in GetComponentsInChildren<Collider2D>())
            {
                child.enabled = value;
            }
        }
    }

    // turning off the script should allow the spawning to still occur
    protected void SetComponentsActive(bool value)
    {
        // Toggles every other MonoBehaviour on this object, then the renderer, the colliders and,
        // if toggleChildParticleSystems is set, child emission.
        isActive = value;

        foreach (MonoBehaviour mb in gameObject.GetComponents<MonoBehaviour>())
        {
            if (mb != this)
            {
                mb.enabled = value;
            }
        }

        SetRendererActive(value);
        SetColliders(value);

        if (toggleChildParticleSystems)
        {
            ToggleChildParticleSystems(value);
        }
    }

    private void FadeOnPause()
    {
        if (renderer2D)
        {
            if (wall)
            {
                float transparency = renderer2D.FadeOnPause(multiply: TransparencyMultiplicators);
                wall.UpdateTransparency(transparency);
            }
            else
            {
                renderer2D.FadeOnPause(multiply: TransparencyMultiplicators);
            }
        }
        else
        {
            gameObject.FadeOnPause();
        }
    }

    public float fadeInDuration = 0.5f;
    public float turningRedSpeed = 3f;

    public float transparencyMultiplicator = 1f;
    private float initialRotation;
    // optimally put on the end of all the dependencies
    private void SetRendererActive(bool value)
    {
        // Without an outline sprite, deactivating stops rendering and the animator. With one, the
        // object stays visible, shows the outline sprite and swaps back to originalSprite when
        // activated.
        if (!outline)
        {
            isRendering = value;
            if (animator2D)
            {
                animator2D.enabled = value;
            }
        }
        else
        {
            if (!value)
            {
                renderer2D.sprite = outline;
                if (animator2D)
                {
                    animator2D.enabled = false;
                }
            }
            else
            {
                renderer2D.sprite = originalSprite;
                if (animator2D)
                {
                    animator2D.enabled = true;
                }
            }
        }
    }

    bool isRendering = true;

    public string spawnCondition = string.Empty;

    public Spawned SpawnStatus
    {
        get
        {
            return spawned;
        }
    }

    Spawned spawned = Spawned.None;


    bool testConditionCoroutineStarted;
    private float redStart;
    public bool showParticleEffects = true;
    public bool toggleChildParticleSystems = true;

    /// <summary>
    /// Triggers only direct children, passing just value; each child's own TriggerSpawn handles its
    /// delays and its children.
    /// </summary>
    private void TriggerChildren(bool value)
    {
        if (triggerChildren)
        {
            foreach (Transform child in transform)
            {
                if (child.GetComponent<SpawnBehaviour>())
                {
                    child.GetComponent<SpawnBehaviour>().TriggerSpawn(value);
                }
            }
        }
    }

    /// <summary>
    /// Checks TestCondition every frame and calls TriggerSpawn again with the original arguments
    /// once the condition passes. The flag stops TriggerSpawn from starting a second copy of this
    /// coroutine.
    /// </summary>
    private IEnumerator DoWaitForConditionFulfill(bool value, bool immediate, bool died)
    {

        testConditionCoroutineStarted = true;
        while (true)
        {
            if (!gameObject)
            {
                yield break;
            }

            if (TestCondition())
            {
                testConditionCoroutineStarted = false;
                TriggerSpawn(value, immediate, died);
                yield break;
            }

            yield return null;
        }
    }

    private bool TestCondition()
    {
        // A name that is empty or not registered counts as fulfilled, and so does a registered
        // entry whose Condition has been destroyed.
        if (spawnCondition == string.Empty || !Condition.instances.ContainsKey(spawnCondition))
        {
            return true;
        }

        Condition condition = Condition.instances[spawnCondition];

        if (condition && !condition.ConditionMet())
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Activation waits for the spawn condition, and a request for the state already reached
    /// returns early. died records the new state and then destroys the object. Otherwise the change
    /// goes through DelayActivation when birthDelay is nonzero, immediate is false and the object
    /// is active in the hierarchy, which coroutines need; else children and Spawn run at once.
    /// </summary>
    public void TriggerSpawn(bool value = true, bool immediate = false, bool died = false)
    {
        if (value)
        {
            if (!TestCondition())
            {
                if (!testConditionCoroutineStarted)
                {
                    StartCoroutine(DoWaitForConditionFulfill(value, immediate, died));
                }
                return;
            }
        }

        // && binds tighter than ||, so this reads as (activate and already Active) or (deactivate
        // and already Inactive).
        if (value && spawned == Spawned.Active || !value && spawned == Spawned.Inactive)
        {
            return;
        }

        if (!value)
        {
            spawned = Spawned.Inactive;
        }
        else
        {
            spawned = Spawned.Active;
        }

        if (died)
        {
            Destroy(gameObject);
            return;
        }

        if (birthDelay != 0f && !immediate && gameObject.activeInHierarchy)
        {
            StartCoroutine(DelayActivation(value));
        }
        else
        {
            TriggerChildren(value);
            Spawn(value);
        }

        // Plays the trigger sound only for non-immediate activations of enemies that are not set
        // to activate on start.
        if (value && !immediate && GetComponent<Enemy>() && activeOnStart != activeStates.OnStart)
        {
            AudioManager.instance.PlaySound3D(SoundEvents.triggerEnemy, transform.position);
        }
    }

    private void Spawn(bool value)
    {
        // An object whose device requirement isn't met is destroyed the first time it spawns,
        // whether activating or deactivating. A TVOS requirement never passes here.
        if (!DeviceConditionFulfilled())
        {
            Destroy(gameObject);
            return;
        }

        SetComponentsActive(value);
        Utility.Trigger(OnSpawn);
    }

    public event Callback OnSpawn;

    private bool isFadingIn = false;
    private bool DeviceConditionFulfilled()
    {
        if (deviceRequirement != ScreenDependency.None)
        {
            if (deviceRequirement == ScreenDependency.Phone && MainScript.instance.deviceInfo.ScreenSize != DeviceInfo.ScreenSizeType.Phone)
            {
                return false;

            }

            if (deviceRequirement == ScreenDependency.Tablet && MainScript.instance.deviceInfo.ScreenSize != DeviceInfo.ScreenSizeType.Tablet)
            {
                return false;
            }

            if (deviceRequirement == ScreenDependency.TVOS)
            {
                return false;
            }
        }

        return true;
    }

    #region DelayActivation
    /// <summary>
    /// Waits spawnDelay in game time, then triggers the children. For activation outside the
    /// Winning state, it shows the renderer and wall and fades in before Spawn enables the rest;
    /// deactivation skips the fade. isFadingIn keeps Update from fading on pause meanwhile.
    /// </summary>
    private IEnumerator DelayActivation(bool value)
    {
        isFadingIn = true;

        if (spawnDelay > 0)
        {
            yield return StartCoroutine(Utility.DoWaitGameTime(spawnDelay));
        }

        TriggerChildren(value);

        if (value && fadeInDuration > 0f && !Utility.State(GameState.Winning))
        {
            SetRendererActive(true);
            if (wall)
            {
                wall.enabled = true;
            }

            yield return StartCoroutine(renderer2D.DoFadeIn(fadeInDuration));
        }

        Spawn(value);
        isFadingIn = false;
    }
    #endregion
    /// <summary>
    /// Also controls whether Awake caches child particle systems and whether SetColliders switches
    /// child colliders.
    /// </summary>
    public bool triggerChildren = true;
}
