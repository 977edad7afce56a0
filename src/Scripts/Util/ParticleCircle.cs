/*
 * On Awake, shifts each particle of the legacy ParticleEmitter vertically by sin(time) times the
 * frame delta and logs each position magnitude. It then writes the modified array back to the
 * emitter.
 */
using UnityEngine;

public class ParticleCircle : MonoBehaviour {

    void Awake()
    {
        Particle[] particles = GetComponent<ParticleEmitter>().particles;
        for (int i = 0; i < particles.Length; i++)
        {
            float distance = particles[i].position.magnitude;
            Utility.Log(distance);
            float delta = Mathf.Sin(Time.time) * Time.deltaTime;
            particles[i].position += new Vector3(0, delta, 0);
        }
        GetComponent<ParticleEmitter>().particles = particles;
    }
 
}
