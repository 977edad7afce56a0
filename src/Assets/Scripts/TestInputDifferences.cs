/*
 * Logs, for each moving touch, how far its delta differs from the change in the raw Horizontal and
 * Vertical axes since the touch began or last moved.
 */
using UnityEngine;

public class TestInputDifferences : MonoBehaviour {
	private Vector2 last;

	void Update() {
		foreach (Touch t in Input.touches) {
			if (t.phase == TouchPhase.Began) {
				last = new Vector2(Input.GetAxisRaw("Horizontal"), Input.GetAxisRaw("Vertical"));
			}
			if (t.phase == TouchPhase.Moved) {
				// The pixel delta is scaled to twice the fraction of the screen; for example, 50
				// px on a 1000 px width gives 0.1.
				Vector2 deltaPositionCenter = new Vector2(t.deltaPosition.x / Screen.width * 2, t.deltaPosition.y / Screen.height * 2);
				Vector2 difference = new Vector2(
					deltaPositionCenter.x - (Input.GetAxisRaw("Horizontal") - last.x),
					deltaPositionCenter.y - (Input.GetAxisRaw("Vertical") - last.y)
				);
				Debug.Log("Input diff: "+difference.x+", "+difference.y);
				last = new Vector2(Input.GetAxisRaw("Horizontal"), Input.GetAxisRaw("Vertical"));
			}
		}
	}
}
