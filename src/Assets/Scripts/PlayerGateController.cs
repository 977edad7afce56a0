/*
 * Drives the player from its starting point to the gate. GetWorldPosition lerps toward the gate by
 * elapsed time over duration, and IsPressed holds true until that time runs out. Time only
 * advances while gateTransitionEnabled is set, and Start records the starting point once.
 */
using UnityEngine;

public class PlayerGateController : MonoBehaviour, IPlayerController
{
    public float duration = 1;
    public GameObject gate;
    public Material portalMaterial;
    public bool gateTransitionEnabled;

    bool started;
    bool isEnabled = true;
    Vector3 startPosition;
    float transitionTime;

    // Public because Gate calls it right after AddComponent; the engine calls it once more before the first Update
    public void Start()
    {
        if (started)
            return;
        started = true;
        startPosition = transform.position;
    }

    void Update()
    {
        if (gateTransitionEnabled)
            transitionTime += Time.deltaTime;
    }

    public bool IsPressed()
    {
        return started && isEnabled && transitionTime < duration;
    }

    public bool IsInvincible()
    {
        return true;
    }

    public Vector3 GetWorldPosition()
    {
        if (!gate)
            return startPosition;
        // The result is clamped, so after duration has passed the gate's own position is returned,
        // and a duration of 0 jumps straight there; for example, 0.5 s of a 1 s duration gives the
        // midpoint.
        float progress = duration > 0 ? Mathf.Clamp01(transitionTime / duration) : 1;
        return Vector3.Lerp(startPosition, gate.transform.position, progress);
    }

    public void SetEnabled(bool value)
    {
        isEnabled = value;
    }

    public bool IsControllableInWinningState
    {
        get { return true; }
    }
}
