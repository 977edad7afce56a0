/*
 * Moves an enemy in a straight line while it spins, and reflects its travel direction off the
 * screen borders. Update moves, rotates, then calls Bounce, which reads border-collision flags
 * from the base class. Bounce flips the matching direction component, snaps back to last frame's
 * position and clears the flags. ShowBounceEffect runs before that clearing, so it can still tell
 * which border was hit when it places the sound, haptic pulse and particle effect at the screen
 * edge.
 */
using UnityEngine;

public class BounceEnemy : Enemy
{
    public float rotationSpeed = 5f;
    /// <summary>
    /// Travel direction, seeded from the facing in Start and kept apart from the spin applied by
    /// Rotate.
    /// </summary>
    private Vector3 direction;
    private Vector3 positionLastFrame;
    public GameObject bounceEffect;
    public bool switchRotationOnCollision;

    public AnimationCurve pingCurve;
    public float pingDuration = 0.5f;

    void Start()
    {
        base.Start();
        positionLastFrame = transform.position;
        direction = transform.Forward2D();
    }

    void OnDrawGizmos()
    {
        Gizmos.DrawLine(transform.position, (Vector3)((Vector2)transform.position + transform.Forward2D())); //Direction
        base.OnDrawGizmos();
    }

    void Update()
    {
        Move(direction);
        Rotate(rotationSpeed);
        Bounce();

        base.Update();
        // Recorded after all movement, so a bounce on the next frame can return the enemy to this
        // position.
        positionLastFrame = transform.position;
    }
    void Bounce()
    {
        if (speed == 0 || !MainScript.instance.InGame)
        {
            return;
        }

        // Bounces only while still heading outward, e.g. x = 4 with direction.x = 0.5; once
        // flipped to -0.5, the same flag no longer reflects it back.
        if (borderCollisionVertical && (transform.position.x > 0 && direction.x > 0 || transform.position.x < 0 && direction.x < 0))
        {
            Vector2 newDir = new Vector2(-direction.x, direction.y);
            if (switchRotationOnCollision)
                rotationSpeed *= -1;

            direction = newDir;
            this.transform.position = positionLastFrame;
            ShowBounceEffect();
        }

        if (borderCollisionHorizontal && (transform.position.y > 0 && direction.y > 0 || transform.position.y < 0 && direction.y < 0))
        {
            Vector2 newDir = new Vector2(direction.x, -direction.y);
            if (switchRotationOnCollision)
                rotationSpeed *= -1;

            direction = newDir;
            this.transform.position = positionLastFrame;
            ShowBounceEffect();
        }

        borderCollisionVertical = false;
        borderCollisionHorizontal = false;
    }

    void ShowBounceEffect()
    {
        if (!MainScript.instance.InGame)
        {
            return;
        }

        AudioManager.instance.PlaySound3D(SoundEvents.bounceHit, transform.position);
        HapticFeedback.Bounce();
        if (!bounceEffect)
            return;

        Vector3 position = Vector3.zero;
        Quaternion rot = Quaternion.identity;

        if (borderCollisionVertical)
        {
            // Puts the effect on the left or right screen edge at half the visible width
            // (orthographicSize times aspect ratio); if both flags are set, the horizontal branch
            // below overrides this.
            position = new Vector3(((transform.position.x < 0) ? -1 * MainScript.instance.mainCam.orthographicSize * MainScript.instance.AspectRatio : MainScript.instance.mainCam.orthographicSize * MainScript.instance.AspectRatio), transform.position.y, 0);
            rot = Quaternion.Euler(new Vector3(0, 0, (direction.x < 0) ? 90 : 270));
        }

        if (borderCollisionHorizontal)
        {
            position = new Vector3(transform.position.x, ((transform.position.y < 0) ? -1 * MainScript.instance.mainCam.orthographicSize : MainScript.instance.mainCam.orthographicSize), 0);
            rot = Quaternion.Euler(new Vector3(0, 0, (direction.y > 0) ? 0 : 180));
        }

        GameObject effect = Instantiate(bounceEffect, position, rot) as GameObject;
        foreach (Transform t in effect.transform)
        {
            ParticleSystem ps = t.GetComponent<ParticleSystem>();
            if (ps)
            {
                // Turns each child particle system's start rotation back by the effect's z angle,
                // converted from degrees to radians.
                ps.startRotation -= ((rot.eulerAngles.z) * Mathf.PI / 180);
            }
        }
        Destroy(effect, 5f);
        mySpawnBehaviour.GlowOnce(pingCurve,pingDuration);
    }
}
