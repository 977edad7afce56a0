/*
 * Vibration strength selector, offered only on devices that support vibration; each click moves to
 * the next strength, updates the sprite and saves the setting.
 */
using UnityEngine;

public class VibrationIcon : MenuIcon {

    SpriteRenderer renderer2D;

    public Sprite vibrationLow;
    public Sprite vibrationHigh;
    public Sprite vibrationOff;

    public override bool Condition() {
        return SystemInfo.supportsVibration;
    }

    void Start() {
        base.Start();
        renderer2D = GetComponent<SpriteRenderer>();
        UpdateSprite();
    }

    /// <summary>
    /// Only Low and High have their own sprites; any other strength shows the off sprite.
    /// </summary>
    void UpdateSprite() {
        if (HapticFeedback.vibrationStrength == VibrationStrength.Low) {
            renderer2D.sprite = vibrationLow;
        } else if (HapticFeedback.vibrationStrength == VibrationStrength.High) {
            renderer2D.sprite = vibrationHigh;
        } else {
            renderer2D.sprite = vibrationOff;
        }
    }

    public override void ButtonClicked() {
        // Wraps by the number of enum names, which assumes the values run 0..n-1; with three
        // names, value 2 goes to 0.
        HapticFeedback.vibrationStrength = (VibrationStrength)(((int)HapticFeedback.vibrationStrength + 1) % System.Enum.GetNames(typeof(VibrationStrength)).Length);

        UpdateSprite();

        SaveAndLoad.VibrationStrength = HapticFeedback.vibrationStrength;
        SaveAndLoad.Save();
    }
}
