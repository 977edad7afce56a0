/*
 * Singleton created on first access to Instance. Each Update it polls Input.deviceOrientation and
 * raises OnDeviceOrientationChanged when the value changes. FaceUp and FaceDown are ignored, so
 * laying the device flat keeps the last orientation.
 */
using System;
using UnityEngine;

/// <summary>
/// Detect changes in device orientation.
/// </summary>
public class DeviceOrientationHandler : MonoBehaviour
{
    public event Action<DeviceOrientation> OnDeviceOrientationChanged;

    private static DeviceOrientationHandler _instance;
    /// <summary>
    /// Starts as LandscapeLeft, so a device already in that orientation raises no event at startup.
    /// </summary>
    private DeviceOrientation currentOrientation = DeviceOrientation.LandscapeLeft;

    public static DeviceOrientationHandler Instance
    {
        get
        {
            // Unity's bool check also treats a destroyed instance as missing, so a new GameObject
            // is created.
            if (!_instance)
            {
                var go = new GameObject("Device Orientation Handler");
                _instance = go.AddComponent<DeviceOrientationHandler>();
                return _instance;
            }
            else
            {
                return _instance;
            }
        }
    }

    private void Update()
    {
        DeviceOrientation orientation = Input.deviceOrientation;
        if (currentOrientation != orientation
            && orientation != DeviceOrientation.FaceUp
            && orientation != DeviceOrientation.FaceDown)
        {
            currentOrientation = orientation;
            if (OnDeviceOrientationChanged != null)
            {
                OnDeviceOrientationChanged(orientation);
            }
        }
    }
}
