using UnityEngine;

// Settings for a player who is new to the game, applied by MainScript.Awake (it sits on the Main object): the tutorial
// guide lines in the first level and a longer pause on the win screen of the tutorial levels.
public class FirstStartMeasures : MonoBehaviour
{
    public bool showTutorialLinesInFirstLevel = true;
    public bool longerPauseOnFirstLevels = true;

    public void Run()
    {
        Utility.Log("Applying first start measures");
        if (showTutorialLinesInFirstLevel && MainScript.instance.showTutorialLines == MainScript.TutorialLines.Disabled)
            MainScript.instance.showTutorialLines = MainScript.TutorialLines.ShowInFirstLevel;
        Gate.longerPauseOnFirstLevels = longerPauseOnFirstLevels;
    }
}
