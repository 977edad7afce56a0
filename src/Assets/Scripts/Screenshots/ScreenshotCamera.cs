/*
 * Owns a camera that stays disabled and renders only on request. Awake picks an image height from
 * the quality level, creates a 1.5:1 render texture, points the camera at it and widens the mask
 * to match. TakeScreenshot hides the gate, speed points and player, renders the lens-flare camera
 * with a reduced culling mask and then this camera into that texture, asks the current level icon
 * to build a preview, and restores everything. TakeShareableScreenshot hides the UI, renders at
 * full screen size into a separate texture, saves it to a file, restores the UI and returns that
 * texture. Both methods depend on the MainScript, Player, SpeedPoints and Gate singletons
 * existing.
 */
using UnityEngine;

public class ScreenshotCamera : MonoBehaviour
{
    public static ScreenshotCamera instance;
    public RenderTexture screenShot;
    public GameObject mask;
    public bool takeScreenshots = true;
    public int currentKey = -1;
    public const float targetRatio = 1.5f;
    /// <summary>
    /// The default 280 gives a 420x280 texture. Medium quality gives 300x200, and Low or lower
    /// gives 240x160.
    /// </summary>
    private int imageHeight = 280;

    private void Awake()
    {
        if (Quality.instance.level == Quality.Level.Medium)
        {
            Utility.Log("Lower screenshot resolution to 320");
            imageHeight = 200;
        }
        else if (Quality.instance.level <= Quality.Level.Low)
        {
            Utility.Log("Lower screenshot resolution to 240");
            imageHeight = 160;
        }

        instance = this;

        GetComponent<Camera>().enabled = false;
        // The width is the height times targetRatio, truncated: (int)(280 * 1.5) = 420. A depth of
        // 0 means the texture has no depth buffer.
        screenShot = new RenderTexture((int)(imageHeight * targetRatio), imageHeight, 0);
        currentKey = MainScript.instance.CurrentLevelId;
        GetComponent<Camera>().targetTexture = screenShot;

        // Only the x scale is multiplied by targetRatio, which stretches the mask to the texture's
        // 1.5:1 shape.
        mask.transform.localScale = new Vector3(mask.transform.localScale.x * targetRatio, mask.transform.localScale.y,
            mask.transform.localScale.z);
    }

    private void OnDestroy()
    {
        // Frees the texture created in Awake, since it is not released automatically.
        Destroy(screenShot);
    }

    public void TakeScreenshot()
    {
        Utility.Log("Take screenshot of scene " + MainScript.instance.CurrentLevelId);
        currentKey = MainScript.instance.CurrentLevelId;

        if (mask)
        {
            mask.SetActive(true);
        }

        // Move lights and gate out of camera view temporarily
        var tempPosition = Gate.currentInstance.transform.position;
        if (Gate.currentInstance.gateEffect)
        {
            // The effect is detached so it does not follow the gate out to the far position. It is
            // reattached after the render.
            Gate.currentInstance.gateEffect.transform.parent = null;
        }
        // Puts the gate at (1000, 1000, 1000), outside the camera's view.
        Gate.currentInstance.transform.position = Vector3.one * 1000;


        // Hide speedpoints and player 
        bool wasActive = false;
        // Remembers whether the container was shown, so it is re-enabled only if it was active
        // before.
        if (SpeedPoints.instance.SpeedPointsContainer.activeSelf)
        {
            wasActive = true;
            SpeedPoints.instance.SpeedPointsContainer.SetActive(false);
        }

        Player.instance.gameObject.SetActive(false);

        //  Render Screenshot
        MainScript.instance.renderSettings.LensFlareScript.SetOrigin(Gate.currentInstance.transform.position);
        // The lens-flare camera's mask is changed only for this render and restored after the
        // preview is built.
        int backup = MainScript.instance.renderSettings.lensFlareCam.cullingMask;
        // Turns on every layer except 5, 9, 10, 13, 14 and 16.
        MainScript.instance.renderSettings.lensFlareCam.cullingMask = ~(1 << 5) & ~(1 << 9) & ~(1 << 10) & ~(1 << 13) & ~(1 << 14) & ~(1 << 16);
        MainScript.instance.renderSettings.lensFlareCam.Render();

        GetComponent<Camera>().enabled = true;
        GetComponent<Camera>().Render();
        GetComponent<Camera>().enabled = false;

        if (mask)
        {
            mask.SetActive(false);
        }

        


        // Runs while the gate, speed points and player are still hidden.
        MainScript.instance.CurrentLevelIcon.CreateLevelPreview();



        MainScript.instance.renderSettings.lensFlareCam.cullingMask = backup;

        //  Movbing lights and gate back before they are visible again
        Gate.currentInstance.transform.position = tempPosition;
        if (Gate.currentInstance.gateEffect)
        {
            Gate.currentInstance.gateEffect.transform.parent = Gate.currentInstance.transform;
        }
        // The flare origin was set at the far position before rendering, so it is reset after the
        // gate moves back.
        Gate.currentInstance.SetLensFlaresOrigin();
        //  Show Player and Speedpoints again
        if (wasActive)
        {
            SpeedPoints.instance.SpeedPointsContainer.SetActive(true);
        }

        Player.instance.gameObject.SetActive(true);
    }

    /// <summary>
    /// If consistentRenderTexture is false, the texture comes from the temporary pool; if true, a
    /// new RGB565 texture is created. Either way it is returned without being released here.
    /// </summary>
    public RenderTexture TakeShareableScreenshot(string path, bool consistentRenderTexture = false)
    {
        Utility.Log("Take in-game screenshot of scene " + MainScript.instance.CurrentLevelId);

        //  HIDE UI ELEMENTS

        bool blackMaskWasActive = false;
        if (MainScript.instance.blackMask.enabled)
        {
            MainScript.instance.blackMask.enabled = false;
            blackMaskWasActive = true;
        }

        // Hide player dots and action circle
        bool speedPointsWereActive = false;
        if (SpeedPoints.instance.SpeedPointsContainer.activeSelf)
        {
            speedPointsWereActive = true;
            SpeedPoints.instance.SpeedPointsContainer.SetActive(false);
        }

        // The action circle is interpolated with 1 before the capture and with no argument
        // afterwards.
        Player.instance.InterpolateActionCircle(1);

        // Render screenshot
        GUIContainer.mainGUIContainer.gameObject.SetActive(false);
        
        // Render lensflare
        if (MainScript.instance.PPLensFlareEffectActivated)
            MainScript.instance.renderSettings.lensFlareCam.Render();

        // Render main scene
        Camera ssCamera = GetComponent<Camera>();
        RenderTexture rt;
        if(!consistentRenderTexture)
            rt = RenderTexture.GetTemporary(Screen.width, Screen.height);

        else
            rt = new RenderTexture(Screen.width, Screen.height, 0, RenderTextureFormat.RGB565);

        ssCamera.targetTexture = rt;
        ssCamera.enabled = true;
        ssCamera.Render();
        ssCamera.enabled = false;

        // Reads rt back through targetTexture, saves it to path, and destroys the copy straight
        // away because only the file is kept.
        Texture2D texture = Utility.RenderTextureToTexture2D(ssCamera.targetTexture, TextureFormat.RGB24);
        Utility.SaveTextureToFile(texture, path);
        Destroy(texture);

        // Show UI elements again
        if(blackMaskWasActive)
            MainScript.instance.blackMask.enabled = true;

        // Show speedpoints again
        if (speedPointsWereActive)
        {
            SpeedPoints.instance.SpeedPointsContainer.SetActive(true);
        }

        Player.instance.InterpolateActionCircle();

        GUIContainer.mainGUIContainer.gameObject.SetActive(true);

        // Points the camera back at the small texture so later TakeScreenshot calls render into it
        // again.
        ssCamera.targetTexture = screenShot;
        return rt;
    }
}
