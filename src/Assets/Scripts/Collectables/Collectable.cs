/*
 * Acts as a pickup that, on Start, caches its components, records its spawn position, silences its
 * winning particles, derives an id from its name, registers itself as the latest collectable,
 * raises NewCollectableInstantiated, plays an appear sound and adds a solid copy of its circle
 * collider. When an object tagged Player enters its trigger, it raises CollectablePickedUp with
 * its id and calls Die. Die runs at most once because of the dying flag: it notifies the Player,
 * removes both colliders and starts the DoDestruct coroutine.
 */
using UnityEngine;

public partial class Collectable : MonoBehaviour
{
    public bool triggersNextLevel;
    /// <summary>
    /// Overwritten by every Start, so it refers to whichever collectable started most recently.
    /// </summary>
    public static Collectable latestCollectable;
    public ParticleSystem winningParticles;
    private SpriteRenderer renderer2D;
    /// <summary>
    /// Captured in Start and passed to the Player in Die, so it is the spawn position rather than
    /// the position at pickup.
    /// </summary>
    Vector3 initialPosition;
    public int id { get; private set; }
    CircleCollider2D secondCollider;
    public GameObject[] triggeredUnits;
    public static event Callback NewCollectableInstantiated;
    public static event IntCallback CollectablePickedUp;
    /// <summary>
    /// Set once in Die; it blocks repeat pickups and a second run of Die.
    /// </summary>
    protected bool dying = false;
    CircleCollider2D circleCollider2D;

    public AnimationCurve fadeCurveOnPickup;
    public AnimationCurve sizeChangeOnPickup;
    public AnimationCurve specularColorOnPickup;
    public float sizeChangeDuration = 0.4f;

    protected void Start()
    {
        circleCollider2D = GetComponent<CircleCollider2D>();
        renderer2D = GetComponent<SpriteRenderer>();
        initialPosition = transform.position;

        if (winningParticles)
        {
            var emission = winningParticles.emission;
            emission.enabled = false;
        }

        AssignCollectableId();

        latestCollectable = this;

        if (NewCollectableInstantiated != null)
            NewCollectableInstantiated();

        AudioManager.instance.PlaySound3D(SoundEvents.collectableAppear, transform.position, false, false);

        // add collider in code to prevent users from breaking unity setups
        AddCollider();
    }

    private void AddCollider()
    {
        // Without the original collider there is no radius or offset to copy, so no second
        // collider is added.
        if (!circleCollider2D)
            return;

        // add second collider so scale of the object can be be changed without breaking trigger calcs
        secondCollider = gameObject.AddComponent<CircleCollider2D>();
        secondCollider.radius = circleCollider2D.radius;
        secondCollider.offset = circleCollider2D.offset;
        // A non-trigger copy makes the collectable solid, while the original collider keeps
        // handling trigger events.
        secondCollider.isTrigger = false;
    }

    private void AssignCollectableId()
    {
        // Uses the first digit from 1 to 8 that appears in the name, minus one: "Star3" gives 2,
        // and "Star13" gives 0 because "1" is checked first. A name with no such digit keeps the
        // default id of 0.
        for (int i = 1; i < 9; i++)
        {
            if (name.Contains("" + i))
            {
                id = i - 1;
                break;
            }
        }
    }
    protected void Update()
    {
        if (dying)
            return;
    }

    void OnTriggerEnter2D(Collider2D other)
    {
        if (other.tag == "Player" && !dying)
        {
            if (CollectablePickedUp != null)
                CollectablePickedUp(id);
            Die();
        }
    }

    public void Die()
    {
        if (!dying)
        {
            dying = true;

            // Destroy only takes effect at the end of the frame, so disabling the collider first
            // stops further contacts in the current frame.
            if(secondCollider)
                secondCollider.enabled = false;

            Player.instance.DotCollected(transform.position, true, initialPosition, true);
            Player.instance.CollectableCollected(initialPosition);

            Destroy(circleCollider2D);
            if(secondCollider)
                Destroy(secondCollider);

            StartCoroutine(DoDestruct());
            HapticFeedback.CollectableDies();
        }
    }
}
