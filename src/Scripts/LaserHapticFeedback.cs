/*
 * Plays the laser haptic effect while this component is enabled.
 */
using UnityEngine;

public class LaserHapticFeedback : MonoBehaviour {

    void OnEnable()
    {
        HapticFeedback.LaserShoots(true);
    }

    void OnDisable()
    {
        HapticFeedback.LaserShoots(false);
    }
}
