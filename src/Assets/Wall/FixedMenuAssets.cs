/*
 * Keeps this object's scale proportional to the camera's visible width compared with the width at
 * Start, and hands the zoom factor to its children's transparency. The work runs only in frames
 * where LevelSelectionCreator's zoom factor changed.
 */
using UnityEngine;

public class FixedMenuAssets : MonoBehaviour {
	float standardWidth;
	float lastZoomFactor = -1;


	// Use this for initialization
	void Start () {
		standardWidth = MainScript.instance.mainCam.orthographicSize * CameraScript.targetaspect;
	}
	
	// Update is called once per frame
	void LateUpdate () {
		float currentZoomFactor = LevelSelectionCreator.Instance.CameraZoomFactor;
		if(currentZoomFactor != lastZoomFactor){
			float width = MainScript.instance.mainCam.orthographicSize * CameraScript.targetaspect;
			// For example, an orthographic size that grows from 5 to 10 gives a uniform scale of
			// 2.
			float widthScale = width / standardWidth;
			transform.localScale = new Vector3(widthScale, widthScale, widthScale);
			gameObject.SetRendererTransparencyOfChildren(currentZoomFactor);
		}
		lastZoomFactor = currentZoomFactor;
	}
}
