/*
 * Turns emission on for all child particle systems while enabled and off when disabled. Each frame
 * it sets their playback speed from the game speed or from the player's smoothed speed.
 */
using UnityEngine;

// Plays the child particle systems, at game or player speed, while enabled.
public class SpecialEffects : MonoBehaviour
{
    public bool multiplicateSpeedWithPlayerSpeed;

    ParticleSystem[] particleSystems;

    void Awake()
    {
        particleSystems = GetComponentsInChildren<ParticleSystem>();
    }

    void OnEnable()
    {
        SetEmission(true);
    }

    void OnDisable()
    {
        SetEmission(false);
    }

    void SetEmission(bool value)
    {
        if (particleSystems == null)
            return;
        foreach (ParticleSystem ps in particleSystems)
        {
            var emission = ps.emission;
            emission.enabled = value;
        }
    }

    void Update()
    {
        // In player mode the speed is 1 when the player's smoothed speed equals
        // Enemy.playerSpeedTimeDivision.
        float speed = multiplicateSpeedWithPlayerSpeed
            ? Player.instance.SmoothSpeed.magnitude / Enemy.playerSpeedTimeDivision
            : MainScript.instance.GameSpeedNormalized;
        foreach (ParticleSystem ps in particleSystems)
            ps.playbackSpeed = speed;
    }
}
