/*
 * Destroys itself on the master branch. Otherwise it sorts touches each frame into a left strip
 * and a right strip, each 100 px wide, and a middle region. Two touches in each strip, followed by
 * lifting all fingers, turns on the menu and debug settings. Six or more middle touches delete the
 * saves.
 */
using UnityEngine;

public class SecretDebugMenuUnlock : MonoBehaviour {
	bool waitForRelease = false;

	void Update() {
		if (Branch.gitBranch == GitBranch.Master) {
			Destroy(gameObject);
			return;
		}
		int left = 0;
		int right = 0;
		int middle = 0;
		foreach (var touch in Input.touches) {
			if (touch.position.x > Screen.width - 100) {
				right++;
			} else if (touch.position.x < 100) {
				left++;
			} else {
				middle++;
			}
		}
		if (left == 2 && right == 2) {
			waitForRelease = true;
		}
		if (waitForRelease && Input.touches.Length == 0) {
			MainScript.instance.showMenu = true;
			MainScript.instance.developerSettings.enableDebugMenu = true;
			MainScript.instance.developerSettings.enabled = true;
			waitForRelease = false;
		}
		if (middle >= 6) {
			MainScript.instance.DeleteSaves();
		}
	}
}
