/*
 * Pause icon shown only when offset touch is allowed, no finger is down and normalized game speed
 * is 1. A click is handed to the touch controller.
 */
using UnityEngine;

public class OffsetPauseIcon : MenuIcon
{
    PlayerTouchController tc;

    void Start()
    {
        tc = Player.instance.GetComponent<PlayerTouchController>();
        base.Start();
    }

    public override bool Condition()
    {
        return tc != null && !tc.FingerOnScreen && tc.allowOffsetTouch && MainScript.instance.GameSpeedNormalized == 1f;
    }

    public override void ButtonClicked()
    {
        tc.PauseIconClicked();
    }
}
