/*
 * Icon that opens the leaderboard, shown only in the map: always if alwaysShowTotalScore is set,
 * otherwise for 1.7 s after win points were last being expelled.
 */
using UnityEngine;

public class PurseIcon : MenuIcon
{
    const float fadeOutDelay = 1.7f;

    public static PurseIcon instance;
    void Awake()
    {
        instance = this;
    }

    public bool alwaysShowTotalScore;

    float lastVisibility = -1f;

    public override bool Condition()
    {
        if (alwaysShowTotalScore)
            return MainScript.instance.InMap;
        if (!MainScript.instance.InMap)
            return false;
        
        if (LevelIcon.isExpellingWinPoints)
            lastVisibility = Time.time;
        // Every fully-zoomed-out frame resets the timestamp to leave 0.01 s, so the icon stays
        // shown while zoomed out and hides almost at once after leaving that state.
        if (LevelSelectionCreator.Instance.FullyZoomedOut)
            lastVisibility = Time.time - fadeOutDelay + 0.01f;

        return Time.time - lastVisibility <= fadeOutDelay;
    }

    public override void ButtonClicked()
    {
        if (GameCenter.instance)
		    GameCenter.instance.ShowLeaderboard();
    }
}
