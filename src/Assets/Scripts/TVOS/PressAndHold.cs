/*
 * Fades a hint in while isVisible is set: each frame its alpha rises from 0 toward 1 - GameSpeed
 * over fadeInTime, and its scale follows the player's action circle times sizeMultiplier. Hiding
 * resets timeAlive, so the next showing fades in again.
 */
using UnityEngine;
using UnityEngine.UI;

public class PressAndHold : MonoBehaviour {
	SpriteRenderer sr;
	CanvasRenderer cr;

	[HideInInspector]
	public bool isVisible;
	float timeAlive;

	public float sizeMultiplier = 0.6f;
	public float fadeInTime = 0.5f;

	void Awake () {
		sr = GetComponent<SpriteRenderer>();
        cr = GetComponent<CanvasRenderer>();

        UpdateRenderer();
	}

	void Update() {

		UpdateRenderer();

		if (isVisible) {
			timeAlive += Time.deltaTime;
		} else {
			timeAlive = 0;
		}
	}

	void UpdateRenderer () {
		float transparency = 0;

		if (isVisible) {
			float maxTransparency = 1 - MainScript.instance.GameSpeed;
			
			// Example: GameSpeed 0.4, fadeInTime 0.5 and timeAlive 0.25 give progress 0.5 and
			// alpha 0.3.
			float lerpProgress = Mathf.Min(timeAlive / fadeInTime, 1);
			transparency = Mathf.Lerp(0, maxTransparency, lerpProgress);
		}

		if (sr) {
			sr.SetTransparency(transparency);
		}

        if (cr) {
            cr.SetAlpha(transparency);
        }
        
        transform.localScale = Player.instance.GetActionCircleSize() * sizeMultiplier;
	}
}
