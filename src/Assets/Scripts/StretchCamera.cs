/*
 * Each frame, replaces the projection with an orthographic one 1.6 times as wide as it is tall,
 * whatever the screen aspect, with near 1 and far 100; for example, size 5 gives x from −8 to 8
 * and y from −5 to 5.
 */
using UnityEngine;

public class StretchCamera : MonoBehaviour {
	private Camera camera;
	private float ratio;

	void Start () {
		camera = GetComponent<Camera>();
		ratio = 1.6f;
	}
	
	void LateUpdate () {
		camera.projectionMatrix = Matrix4x4.Ortho(-camera.orthographicSize * ratio, camera.orthographicSize * ratio, -camera.orthographicSize, camera.orthographicSize, 1, 100);
	}
}
