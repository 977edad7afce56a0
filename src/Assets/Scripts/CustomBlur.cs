/*
 * Camera image effect that keeps a persistent accumulation texture and blends each new frame into
 * it through a material, so earlier frames linger in later ones. The texture is sized to the
 * screen divided by downSampling and is rebuilt whenever that size changes. When a MainScript
 * exists and is not in a game, frames pass through unchanged.
 */
using UnityEngine;

[ExecuteInEditMode]
[RequireComponent(typeof (Camera))]
public class CustomBlur : MonoBehaviour
{
    public Material material;

    public float fadeSpeed = 0.02f;
    public float capValue = 0.8f;
    public float downSampling = 1;

    public static CustomBlur instance;

    /// <summary>
    /// Destroying this texture in ClearBuffer or OnDisable resets the effect, because the next
    /// OnRenderImage sees null and rebuilds it seeded with the current frame.
    /// </summary>
    RenderTexture accumTexture;
    public void ClearBuffer()
    {
        DestroyImmediate(accumTexture);
    }

    protected void Start()
    {
        instance = this;
        if (!SystemInfo.supportsRenderTextures)
        {
            enabled = false;
            return;
        }
        // The shader values are only read here, so later edits to fadeSpeed or capValue are not
        // sent to the material.
        material.SetFloat("_Fade", fadeSpeed);
        material.SetFloat("_Clamp", capValue);
    }

    protected void OnDisable()
    {
        DestroyImmediate(accumTexture);
    }

    public void ResetAccumulationTexture()
    {
        material.SetFloat("_Clamp", 0);
    }

    private void OnRenderImage(RenderTexture source, RenderTexture destination)
    {
        // For example, 1920x1080 with downSampling 2 gives 960x540, and the int cast truncates any
        // fraction.
        int w = (int)(Screen.width / downSampling);
        int h = (int)(Screen.height / downSampling);
        if (accumTexture == null || accumTexture.width != w || accumTexture.height != h)
        {
            Utility.Log("Creating new accum texture");
            DestroyImmediate(accumTexture);
            accumTexture = new RenderTexture(w, h, 0);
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
