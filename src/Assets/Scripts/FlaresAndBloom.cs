using UnityEngine;

// The lens-flare and bloom image effect on MainScript.renderSettings.lensFlareCam. Nothing is drawn here; the effect keeps
// its state: the flare origin (normalized screen position), the direction (SetReverse), and an intensity that Activate
// raises to 1 over a duration, scaled by GeneralIntensityMultiplicator and, per dependOnGameSpeed, by the game speed.
public class FlaresAndBloom : MonoBehaviour
{
    public static float halfIntensity = 0.5f;

    public float GeneralIntensityMultiplicator = 1;
    public DependOnGameSpeed dependOnGameSpeed = DependOnGameSpeed.Depend;
    public bool includeLensFlareAtSourcePosition;
    public bool effectIsSupported = true;

    public Vector2 Origin { get; private set; }
    public float Reverse { get; private set; }

    bool activated;
    float activationStart;
    float activationStartTime;
    float activationDuration;

    void Awake()
    {
        effectIsSupported = SystemInfo.supportsRenderTextures;
        Origin = new Vector2(0.5f, 0.5f);
        Reverse = 1;
    }

    // Ramps the activation to 1 over duration, from 0 if fromZero, else from where it is
    public void Activate(float duration, bool fromZero = false)
    {
        activationStart = fromZero ? 0 : Activation;
        activationStartTime = Time.time;
        activationDuration = duration;
        activated = true;
    }

    // 0..1: how far the last Activate has come
    public float Activation
    {
        get
        {
            if (!activated)
                return 0;
            if (activationDuration <= 0)
                return 1;
            return Mathf.Lerp(activationStart, 1, (Time.time - activationStartTime) / activationDuration);
        }
    }

    public float Intensity
    {
        get
        {
            float intensity = Activation * GeneralIntensityMultiplicator;
            if (dependOnGameSpeed == DependOnGameSpeed.Depend)
                intensity *= MainScript.instance.GameSpeedNormalized;
            else if (dependOnGameSpeed == DependOnGameSpeed.Reverse)
                intensity *= 1 - MainScript.instance.GameSpeedNormalized;
            return intensity;
        }
    }

    public void SetOrigin(Vector2 normalizedScreenPosition)
    {
        Origin = normalizedScreenPosition;
    }

    public void SetOriginWorldUnits(Vector3 worldPosition)
    {
        Vector3 screenPoint = MainScript.instance.mainCam.WorldToScreenPoint(worldPosition);
        SetOrigin(new Vector2(screenPoint.x / Screen.width, screenPoint.y / Screen.height));
    }

    public void SetReverse(float value)
    {
        Reverse = value;
    }

    // The effect's output is emptied when it is switched off: nothing shows until Activate raises it again
    public void ClearOutputTexture()
    {
        activated = false;
    }
}
