/*
 * Edge-of-screen arrow that points at the latest unfinished level icon, parented under the
 * level-selection menu. A timer grows while no unfinished icon is on screen, the game is not
 * running and input is not locked. After 0.5 s the arrow moves to the screen border toward the
 * icon and turns to face it. Its alpha eases toward 1 while it is shown and toward 0 otherwise.
 */
using UnityEngine;

public class LevelIconPointer : MonoBehaviour {
	SpriteRenderer renderer2D;
	const float distanceFromCenter = 500f;
	float timeSinceLastVisible;
    const float appearanceDelay = 0.5f;
    const float fadeSpeed = 10;

	void Awake(){
		renderer2D = GetComponent<SpriteRenderer>();
		transform.parent = LevelSelectionCreator.Instance.menu.transform;
	}
	
	// Update is called once per frame
	void LateUpdate () {
		if(LevelIcon.latestUnfinishedLevelIcon){
			Vector3 latestIconPosition = LevelIcon.latestUnfinishedLevelIcon.transform.position;
			
			float targetTransparency = 0;

			bool iconVisible = false;
			foreach(LevelIcon li in LevelSelectionCreator.Instance.unfinishedLevelIcons){
				if(li.transform.position.IsVisible())
					iconVisible = true;
			}
			if(!iconVisible && !MainScript.instance.InGame && !LevelSelectionCreator.Instance.InputLocked)
				timeSinceLastVisible += Time.deltaTime;
			else
				timeSinceLastVisible = 0;

            if (timeSinceLastVisible > appearanceDelay){
				targetTransparency = 1;
				// These two assignments put the arrow on the icon, and the screen border position
				// derived from iconOffset then replaces it.
				transform.position = MainScript.instance.mainCam.transform.position;
				Vector3 iconOffset = latestIconPosition - transform.position;
				transform.position = MainScript.instance.mainCam.transform.position + iconOffset;
				Vector2 screenBorder = Vector2.zero;
				screenBorder = iconOffset.GetScreenBorder();
			transform.position = screenBorder;
				transform.LookAt2D(latestIconPosition);
			}
            // Each frame closes a deltaTime * 10 share of the remaining alpha gap, about one sixth
            // at 60 fps.
            Extensions2D.SetTransparency(renderer2D, Mathf.Lerp(renderer2D.color.a, targetTransparency, Time.deltaTime * fadeSpeed));
		}
	}
}
