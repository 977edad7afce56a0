/*
 * Each frame, scales the quad to twice the camera's orthographic half-width and half-height so it
 * covers the visible area.
 */
using UnityEngine;

public class FullscreenQuad : MonoBehaviour {
	public Camera cam;

	void Update(){
		transform.localScale = new Vector3(cam.orthographicSize * CameraScript.targetaspect, cam.orthographicSize) * 2;
	}
}
