/*
 * Gear icon that appears once level 883 is unlocked. A click toggles a submenu and plays the
 * rotate-up or rotate-down sound depending on whether the menu opened.
 */
using UnityEngine;

public class GearIcon : MenuIcon
{
    const int requiredUnlockId = 883;
    const float gearRotation = 135f;
    bool showIcon;
    public GUIContainer subMenu;
    protected override void Start()
    {
        SetUpRequiredUnlockedLevel(requiredUnlockId, OnLevelUnlocked);
        base.Start();
    }

    void OnLevelUnlocked()
    {
        showIcon = true;
        if (!alreadyUnlockedFromBeginning && GameCenter.instance) GameCenter.instance.Init(true);
    }

    protected override void Update()
    {
        base.Update();
        // Each frame the gear turns up to 135 degrees as the submenu's popup curve rises. The
        // direction is reversed when the main container sits at the top.
        iconHandler.initialRotation = (GUIContainer.mainGUIContainer.placedAtTop ? -1 : 1) * subMenu.popupCurve.Evaluate(subMenu.GUIVisibility) * gearRotation;
    }

    public override bool Condition()
    {		
		return showIcon;
    }

    public override void ButtonClicked()
    {
        bool openMenu = subMenu.ToggleMenu();
        AudioManager.instance.PlaySound(openMenu ? SoundEvents.uiGearRotateUp : SoundEvents.uiGearRotateDown, false, false);
    }
}
