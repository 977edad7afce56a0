/*
 * Prompt tied to the level icon at index 816. It is removed once that level is finished, or by a
 * TV controller click while the level is unlocked, and fades in after the gamepad has been used.
 */
using UnityEngine;

public class GamepadButtonPrompt : MonoBehaviour{
    ParentTransparencyAdopter transparencyAdopter;
    float timeAlive;
    private const float appearanceWaitTime = 2f;
    private const float fadeInSpeed = 0.5f;

    private void Awake(){
		// Unity defers Destroy to the end of the frame, so the rest of Awake still runs.
		Destroy(gameObject);
		transparencyAdopter = GetComponent<ParentTransparencyAdopter>();
		transparencyAdopter.multiplicator = 0;
    }

    void Update(){
        IconState iconState = LevelSelectionCreator.Instance.levelIcons[816].iconState;
		if(iconState == IconState.Finished){
			Destroy(gameObject);
		}
		else if(iconState == IconState.Unlocked){
			if(TVOSController.Click)
				Destroy(gameObject);
			
			if(PlayerTVOSController.usedGamepadOnce){
				timeAlive += Time.deltaTime;
				// Stays invisible for 2 s of counted time, then ramps to 1 over 0.5 s; timeAlive
				// 2.25 gives 0.5.
				float multiplicator = Mathf.Clamp(timeAlive - appearanceWaitTime, 0, fadeInSpeed) / fadeInSpeed;
				transparencyAdopter.multiplicator = multiplicator;
			}
		}
    }
}
