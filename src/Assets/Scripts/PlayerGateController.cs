using UnityEngine;

// The player's controller while it enters the gate after a won level (Gate.DoGateTransition adds it and calls Start).
// It holds the player where it touched the gate; once gateTransitionEnabled is set it draws the player into the
// gate's centre over `duration` seconds of real time (the game speed is 0 while winning).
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
