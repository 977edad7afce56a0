/*
 * Holds the settings of a flare and bloom effect and records whether render textures are
 * supported. Its effect methods have empty bodies.
 */
using UnityEngine;

public class FlaresAndBloom : MonoBehaviour
{
    public static float halfIntensity = 0.5f;

    public float GeneralIntensityMultiplicator = 1;
    public DependOnGameSpeed dependOnGameSpeed = DependOnGameSpeed.Depend;
    public bool includeLensFlareAtSourcePosition;
    public bool effectIsSupported = true;

    void Awake()
    {
        // This replaces whatever value the inspector set.
        effectIsSupported = SystemInfo.supportsRenderTextures;
    }

    public void Activate(float duration, bool fromZero = false)
    {
    }

    public void SetOrigin(Vector2 normalizedScreenPosition)
    {
    }

    public void SetOriginWorldUnits(Vector3 worldPosition)
    {
    }

    public void SetReverse(float value)
    {
    }

    public void ClearOutputTexture()
    {
    }
}
