using UnityEngine;

// Settings for a player new to the game, applied by MainScript.Awake.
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
