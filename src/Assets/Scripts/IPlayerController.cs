/*
 * What the player is driven by: press state, invincibility, position, enabling and control while
 * winning.
 */
using UnityEngine;

public interface IPlayerController
{
    bool IsPressed();
    bool IsInvincible();
    Vector3 GetWorldPosition();
    void SetEnabled(bool value);
    bool IsControllableInWinningState { get; }
}
