/*
 * Letterboxes or pillarboxes the attached camera so its viewport keeps the static targetaspect. It
 * also draws editor gizmos outlining the view at the target, 4:3 and 16:9 aspects. BounceHandler
 * reads targetaspect to size the playfield.
 */
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class CameraScript : MonoBehaviour 
{
	public static float targetaspect = 1.7777778f;
	
	Camera c;
	
	public bool scaleToTargetAspect;
	
	float 		iPadFormat = 4f/3f;
	float 		wideScreenFormat = 16f/9f;
	 
	void Awake ()
	{			
		c = GetComponent<Camera>();
		
		if(scaleToTargetAspect)
		{
			ScaleToTargetAspect();
		}
	}
	
	void ScaleToTargetAspect()
	{
		float windowaspect = (float)Screen.width / (float)Screen.height;
		// Below 1, the window is relatively taller than the target, so the viewport is shortened
		// and centred vertically. For example, a 4:3 window against 16:9 gives 0.75, a height of
		// 0.75 and a y of 0.125.
		float scaleheight = windowaspect / targetaspect;
		
		Camera camera = GetComponent<Camera>();
		
		if (scaleheight < 1.0f)  
		{  
		   Rect rect = camera.rect;
		               
		   rect.width = 1.0f;
		   rect.height = scaleheight;
		   rect.x = 0;
		   rect.y = (1.0f - scaleheight) / 2.0f;
		                               		   
		   camera.rect = rect;
		}
		else 
		{
		   // Otherwise the window is wider, so the width shrinks by the inverse ratio and is
		   // centred horizontally.
		   float scalewidth = 1.0f / scaleheight;
		   
		   Rect rect = camera.rect;
		               
		   rect.width = scalewidth;
		   rect.height = 1.0f;
		   rect.x = (1.0f - scalewidth) / 2.0f;
		   rect.y = 0;
		               
		   camera.rect = rect;
		}
	}
	
	void OnDrawGizmos()
	{		
		if(!c)
			c = GetComponent<Camera>();
		
		
		// Each box is twice orthographicSize times its aspect wide and twice orthographicSize
		// high.
		Gizmos.DrawWireCube(transform.position, new Vector3(c.orthographicSize * targetaspect * 2, c.orthographicSize * 2, 1));
		
		Gizmos.color = Color.green;
		
		Gizmos.DrawWireCube(transform.position, new Vector3(c.orthographicSize * iPadFormat * 2, c.orthographicSize * 2, 1));
		
		Gizmos.color = Color.red;
		
		Gizmos.DrawWireCube(transform.position, new Vector3(c.orthographicSize * wideScreenFormat * 2, c.orthographicSize * 2, 1));
	}
}
