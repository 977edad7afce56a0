/*
 * Icon that toggles the player touch controller's offset mode. It swaps its sprite between on and
 * off, saves the setting and reports the click to analytics. It shows only when the player has a
 * PlayerTouchController, and Start restores the saved state.
 */
using UnityEngine;

public class OffsetIcon : MenuIcon
{
    PlayerTouchController tc;
    public Sprite iconOn, iconOff;
    public TextMesh text;

    SpriteRenderer renderer2D;

    void Start()
    {
        renderer2D = GetComponent<SpriteRenderer>();
        tc = Player.instance.GetComponent<PlayerTouchController>();
        base.Start();
        if (tc != null)
            SetOffsetEnabled(SaveAndLoad.OffsetActivated);
    }

    void SetOffsetEnabled(bool value)
    {
        renderer2D.sprite = value ? iconOn : iconOff;
        tc.SetOffsetEnabled(value);
    }

    public override bool Condition()
    {
        return tc != null;
    }

    public override void ButtonClicked()
    {
        SetOffsetEnabled(!tc.allowOffsetTouch);
        SaveAndLoad.OffsetActivated = tc.allowOffsetTouch;
        SaveAndLoad.Save();
        GoogleAnalyticsHandler.OffsetButtonClicked();
    }
}
