/*
 * Home icon that zooms out to level selection once level 882 is unlocked. After level 839 is
 * unlocked it may also show outside the game, and it takes exit-to-home away from the TV menu. The
 * static instance points at the last copy to run Awake.
 */
using UnityEngine;

public class HomeIcon : MenuIcon
{
    const int requiredUnlockId = 882, fullZoomOutUnlockId = 839;
    bool showIcon;
    public bool allowFullZoomOut;

    public static bool showHomeIconsInGeneral = true;

    public static HomeIcon instance;
    void Awake()
    {
        instance = this;
    }

    void Start()
    {
        SetUpRequiredUnlockedLevel(requiredUnlockId, OnLevelUnlocked);
        SetUpRequiredUnlockedLevel(fullZoomOutUnlockId, OnFullZoomOutUnlocked);

        // Exit-to-home stays allowed while level 839 is missing or still locked.
        if (!LevelSelectionCreator.Instance.levelIcons.ContainsKey(fullZoomOutUnlockId) || LevelSelectionCreator.Instance.levelIcons[fullZoomOutUnlockId].iconState == IconState.Locked)
            TVOSMenu.AllowExitToHome();

		base.Start();
    }

    void OnLevelUnlocked()
    {
		showIcon = true;
    }

    void OnFullZoomOutUnlocked()
    {
        allowFullZoomOut = true;
        if (TVOSMenu.instance) TVOSMenu.instance.PreventExitToHome();
    }

    public bool Unlocked { get { return showIcon; } }

    public override bool Condition()
    {
        bool cond = showIcon && !MainScript.instance.InTransition && showHomeIconsInGeneral;
        // Without full zoom-out the icon shows only in game. With it, the icon shows only below
        // the outermost zoom level; with 3 zoom levels, that means levels 0 and 1.
        if (!allowFullZoomOut) cond = cond && MainScript.instance.InGame;
        else cond = cond && (int)LevelSelectionCreator.Instance.currentZoomLevel < LevelSelectionCreator.Instance.zoomLevels.Count - 1;
        return cond;
    }

    public override void ButtonClicked()
    {
        LevelSelectionCreator.Instance.ZoomOutToLevelSelectionCallback();
        Debug.Log("Button clicked");
    }
}
