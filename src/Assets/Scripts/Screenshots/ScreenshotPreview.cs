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

        transform.position = new Vector3(transform.position.x, transform.position.y, 0);

        float orthoSize = MainScript.instance.mainCam.orthographicSize * 2;

        quadRenderer.transform.localScale = new Vector3(
            orthoSize * MainScript.instance.AspectRatio * screenPercentage,
            orthoSize * screenPercentage,
            1f);

        border.transform.localScale = quadRenderer.transform.localScale + new Vector3(borderWidth * orthoSize,
                                          borderWidth * orthoSize, 1f);

        quadRenderer.material.mainTexture = rt;
    }
}
