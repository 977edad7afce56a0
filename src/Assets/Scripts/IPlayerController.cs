using UnityEngine;

// What Player needs from whatever steers it (touch, mouse, tilt, VR, tvOS remote, a recording, the gate).
public interface IPlayerController
{
    bool IsPressed();
    bool IsInvincible();
    Vector3 GetWorldPosition();
    void SetEnabled(bool value);
    bool IsControllableInWinningState { get; }
}
