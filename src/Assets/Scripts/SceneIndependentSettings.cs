/*
 * Static camera zoom and position that persist across world scene loads.
 */
using UnityEngine;

public static class SceneIndependentSettings
{
    public static float initialCameraZoomFactor = 0.0f;
    public static Vector3 initialCameraPosition = new Vector3();
}
