/*
 * While present, blocks menu control. After minClickWaitTime, a press pins the glow to maximum;
 * releasing destroys the object, restores the menu and opens the full-version link.
 */
using UnityEngine;

public class LinkDemoOnTap : MonoBehaviour {
	private float timeAlive;
	private bool clicked;
	public BlackToWhiteSinusCurve glow;
	public float minClickWaitTime = 1.5f;

	void Update() {
		MainScript.instance.MenuControllable = false;
		timeAlive += Time.deltaTime;
		if (timeAlive >= minClickWaitTime && InputWrapper.GetMouseButton(0)) {
			clicked = true;
			glow.ForceMaximum = true;
		}
		if (clicked && !InputWrapper.GetMouseButton(0)) {
			// Destroy takes effect at the end of the frame, so the following lines still run.
			Destroy(gameObject);
			glow.ForceMaximum = false;
			MainScript.instance.MenuControllable = true;

			LinkDemoAndFullVersion.OpenFullVersionLink ();
		}
	}
}
