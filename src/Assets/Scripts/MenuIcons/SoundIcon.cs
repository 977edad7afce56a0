/*
 * Sound on/off toggle: the sprite mirrors AudioManager.playSound at start and after each click,
 * and every click saves the new setting.
 */
using UnityEngine;

public class SoundIcon : MenuIcon {

    HomeIcon icon;

    public Sprite soundIconOn;
    public Sprite soundIconOff;

    void Start() {
        base.Start();
        UpdateIcon();
    }

    public override bool Condition() {
        return true;
    }

    void UpdateIcon()
    {
        GetComponent<SpriteRenderer>().sprite = AudioManager.instance.playSound ? soundIconOn : soundIconOff;
    }

    public override void ButtonClicked() {
        GoogleAnalyticsHandler.SoundButtonClicked();
        

        // The sprite is refreshed after the toggle so it shows the new state.
        AudioManager.instance.ToggleSound();
        UpdateIcon();
        SaveAndLoad.Save();
    }
}
