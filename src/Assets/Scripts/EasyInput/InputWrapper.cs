/*
 * Answers mouse-button queries from the mouse while editor testing is on, and from touches
 * otherwise, where the button id is ignored.
 */
using UnityEngine;

public static class InputWrapper {
	public static bool GetMouseButton (int id) {
		if (MainScript.instance.testInEditor) {
			return Input.GetMouseButton(id);
		} else {
			return Input.touchCount > 0;
		}
	}
	
	public static bool GetMouseButtonDown (int id) {
		if (MainScript.instance.testInEditor) {
			return Input.GetMouseButtonDown(id);
		} else {
			
			// True if any touch began this frame.
			foreach (Touch t in Input.touches) {
				if (t.phase == TouchPhase.Began) {
					return true;
				}
			}
			
			return false;
		}
	}
}
