/*
 * Renders its camera into an off-screen texture that is shown on another object's material, and
 * runs the same accumulate-and-blend image effect on that camera's output. Update watches the
 * screen size and rebuilds the camera target when it changes. OnRenderImage separately rebuilds
 * the accumulation texture at the same downsampled size. The static instance holds the first of
 * these components to start.
 */
using UnityEngine;

[RequireComponent(typeof(Camera))]
[ExecuteInEditMode]
public class CustomBlurRenderTexture : MonoBehaviour
{
    RenderTexture accumTexture;
    RenderTexture renderTexture;
    public GameObject renderOutputObject;
    public static CustomBlurRenderTexture instance;
    private int lastWidth;
    private int lastHeight;

    public Material black;
    public Material material;

    public float blurAmount = 0.8f;
    public string materialSlot = "_AddTex";
    public float downSampling = 4;

    protected void Start()
    {
        if (!instance)
        {
            instance = this;
        }
        if (!SystemInfo.supportsRenderTextures)
        {
            enabled = false;
            return;
        }

        RecreateRenderTexture();
    }

    private void RecreateRenderTexture()
    {
        lastWidth = Screen.width;
        lastHeight = Screen.height;
        DestroyImmediate(renderTexture);
        // At 1920x1080 with the default downSampling of 4, this yields 480x270. The previous
        // target is destroyed first so that a resize does not leave the old texture behind.
        renderTexture = new RenderTexture((int)(Screen.width / downSampling), (int)(Screen.height / downSampling), 0);
        GetComponent<Camera>().targetTexture = renderTexture;
        // Renderer.material gives this renderer its own material instance, so the texture is bound
        // only on renderOutputObject.
        renderOutputObject.GetComponent<Renderer>().material.SetTexture(materialSlot, renderTexture);
    }

    public void ClearBuffer()
    {
        // Overwrites the accumulation texture in place using the black material instead of
        // destroying it, so the texture keeps its current size.
        Graphics.Blit(accumTexture, accumTexture, black);
    }
        
    public void Update()
    {
        // lastWidth and lastHeight are set only in RecreateRenderTexture, so this check fires once
        // per resolution change.
        if(Screen.width != lastWidth || Screen.height != lastHeight)
        {
            Utility.Log("Resolution change detected: Recreating trail render texture");
            RecreateRenderTexture();
        }
    }

    protected void OnDisable()
    {
        DestroyImmediate(accumTexture);
    }
    
    // Called by camera to apply image effect
    void OnRenderImage(RenderTexture source, RenderTexture destination)
    {
        if (accumTexture == null || accumTexture.width != (int)(Screen.width / downSampling) || accumTexture.height != (int)(Screen.height / downSampling))
        {
            Utility.Log("Create new accumTexture");
            DestroyImmediate(accumTexture);
            accumTexture = new RenderTexture((int)(Screen.width / downSampling), (int)(Screen.height / downSampling), 0);
            accumTexture.hideFlags = HideFlags.HideAndDontSave;
            Graphics.Blit(source, accumTexture);
        }

        material.SetTexture("_OldTex", accumTexture);
        accumTexture.MarkRestoreExpected();
        if (MainScript.instance && !MainScript.instance.InGame)
        {
            Graphics.Blit(source, destination);
            return;
        }

        Graphics.Blit(source, accumTexture, material);
        Graphics.Blit(accumTexture, destination, material);
    }
}
