/*
 * Pressing A renders this camera offscreen at the set resolution and saves the image to path. It
 * then renders again with CreateXRayMaterial active, saves that image to pathAlpha, and restores
 * and frees the render target.
 */
using UnityEngine;
using System.Collections;
using System.IO;


public class PhotostudioCamera : MonoBehaviour {
	private Camera camera;
	private RenderTexture rt;
	public string path = "test.png";
	public string pathAlpha = "test-alpha.png";
	public Vector2 resolution = new Vector2(1024, 1024);
	


	void Update() {
		if (Input.GetKeyDown(KeyCode.A)) {
			StartCoroutine(DoTakeScreenshot());
		}
	}

	IEnumerator DoTakeScreenshot() {
		// Depth 0 creates the texture without a depth buffer.
		this.rt = new RenderTexture((int) resolution.x, (int) resolution.y, 0);
		this.camera = GetComponent<Camera>();
		this.camera.targetTexture = this.rt;
		this.camera.Render();
		Texture2D screenshot = Utility.RenderTextureToTexture2D(this.camera.targetTexture, TextureFormat.ARGB32);
		Utility.SaveTextureToFile(screenshot, path);
		// Each read-back texture is destroyed right after saving.
		Destroy(screenshot);

		CreateXRayMaterial.SetActive(true);
		this.camera.Render();
		screenshot = Utility.RenderTextureToTexture2D(this.camera.targetTexture, TextureFormat.ARGB32);
		Utility.SaveTextureToFile(screenshot, pathAlpha);
		Destroy(screenshot);
		CreateXRayMaterial.SetActive(false);

		Debug.Log ("Screenshot taken: "+path+", "+File.Exists(path));
		// Detaching before Release puts the camera back on screen output before the texture is
		// freed.
		this.camera.targetTexture = null;
		this.rt.Release();
		Destroy(this.rt);
		yield return null;
		
	}
}
