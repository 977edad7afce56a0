/*
 * Always-visible play icon. When fully zoomed out, a click waits until TVOSController.Click is
 * released and then one more frame before clearing menuCalled. Otherwise it presses
 * PlayerTVOSController if one exists.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PlayIcon : MenuIcon
{
	public override bool Condition()
	{
		return true;
	}

	IEnumerator DoSetMenuInactive()
	{
		while (TVOSController.Click)
			yield return null;
		yield return null;
		GUIContainer.mainGUIContainer.menuCalled = false;
    }

    public override void ButtonClicked()
    {		
		if (LevelSelectionCreator.Instance.FullyZoomedOut)
        {
            StartCoroutine(DoSetMenuInactive());
        }
        else if (PlayerTVOSController.instance)
            PlayerTVOSController.instance.Press(true);
    }
}
