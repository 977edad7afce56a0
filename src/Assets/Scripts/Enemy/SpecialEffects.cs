using UnityEngine;

// Particle effects of an object (e.g. the growing object of an exploding FollowEnemy, which enables this while it grows):
// the child particle systems emit while this component is enabled and play at the game speed, or at the player's speed.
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
        float speed = multiplicateSpeedWithPlayerSpeed
            ? Player.instance.SmoothSpeed.magnitude / Enemy.playerSpeedTimeDivision
            : MainScript.instance.GameSpeedNormalized;
        foreach (ParticleSystem ps in particleSystems)
            ps.playbackSpeed = speed;
    }
}
