/*
 * Pulses an Image between black and white along a sine of Time.time; ForceMaximum pins it to
 * white.
 */
using UnityEngine;
using UnityEngine.UI;

public class BlackToWhiteSinusCurve : MonoBehaviour {
	private Image renderer2D;
	public float glowSpeed = 2;

	void Start() {
		renderer2D = GetComponent<Image>();
	}

	public bool ForceMaximum {
		get; set;
	}

	void Update() {
		// Maps the sine to 0..1; glowSpeed 2 gives one full cycle every π seconds, about 3.14.
		float progress = Mathf.Sin(Time.time * glowSpeed) * 0.5f + 0.5f;
		if (ForceMaximum) {
			progress = 1;
		}
		renderer2D.color = new Color(progress, progress, progress, 1);
	}
}
