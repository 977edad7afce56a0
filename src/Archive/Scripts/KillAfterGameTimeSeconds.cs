/*
 * Once MainScript's game time passes gameTimeThreshold, sets emission to zero on every child
 * particle system (when isParticleSystem is set) and then disables itself, so this runs only once.
 */
using UnityEngine;

public class KillAfterGameTimeSeconds : MonoBehaviour
{
    public bool isParticleSystem = true;
    public float gameTimeThreshold = 20f;

    private void Update()
    {
        if (MainScript.instance.CurrentGameTime > gameTimeThreshold)
        {
            Action();
        }
    }

    private void Action()
    {
        if (isParticleSystem)
        {
            foreach (ParticleSystem ps in GetComponentsInChildren<ParticleSystem>())
            {
                ps.SetEmissionRate(0f);
            }
        }

        enabled = false;
    }
}
