/*
 * Every LateUpdate, copies projection and viewport rect from otherCamera, plus its position and
 * culling mask if asked, so this camera matches it.
 */
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class Cameraadopter : MonoBehaviour
{
	public Camera otherCamera;
	public bool adoptPosition;
	public bool adoptCullingMask;
	
	void LateUpdate ()
	{
		GetComponent<Camera>().orthographicSize			= otherCamera.orthographicSize;
		GetComponent<Camera>().orthographic				= otherCamera.orthographic;
		GetComponent<Camera>().rect						= otherCamera.rect;
		
		if(adoptPosition)
		transform.position							= otherCamera.transform.position;
		
		if(adoptCullingMask)
			GetComponent<Camera>().cullingMask = otherCamera.cullingMask;
	}
}
