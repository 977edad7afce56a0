/*
 * Shows a render texture on a quad centred on the main camera, sized to a share of the
 * orthographic view and framed by a slightly larger border.
 */
using UnityEngine;

public class ScreenshotPreview : MonoBehaviour
{
    private const float borderWidth = 0.01f;
    public Renderer quadRenderer;
    public SpriteRenderer border;
    public float screenPercentage = 0.8f;

    public void Setup(RenderTexture rt)
    {
        gameObject.SetActive(true);

        transform.position = MainScript.instance.mainCam.transform.position;

        // z is set to 0 so the preview lies in the scene plane.
        transform.position = new Vector3(transform.position.x, transform.position.y, 0);

        float viewHeight = MainScript.instance.mainCam.orthographicSize * 2;

        // With orthographicSize 5, an aspect ratio of 1.5 and 0.8 coverage, the quad is 12x8.
        quadRenderer.transform.localScale = new Vector3(
            viewHeight * MainScript.instance.AspectRatio * screenPercentage,
            viewHeight * screenPercentage,
            1f);

        // With a view height of 10, the border is 0.1 larger than the quad on each axis.
        border.transform.localScale = quadRenderer.transform.localScale + new Vector3(borderWidth * viewHeight,
                                          borderWidth * viewHeight, 1f);

        quadRenderer.material.mainTexture = rt;
    }
}
