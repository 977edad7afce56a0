/*
 * Renders the camera image into a texture one eighth of the screen size and back, so the frame
 * appears at reduced resolution.
 */
using UnityEngine;

public class Resolution : MonoBehaviour 
{
	RenderTexture test;
	
	void Start()
	{
		test = new RenderTexture(Screen.width / 8 , Screen.height / 8, 0, RenderTextureFormat.Default);
		Debug.Log(RenderTextureFormat.Default);
	}
	
	void OnRenderImage (RenderTexture source, RenderTexture dest)
	{		
		Graphics.Blit(source, test);
		Graphics.Blit(test, dest);
	}
}
