// Stand-in for the Unity engine (UnityEngine): ParticleSystem (Shuriken) and the legacy ParticleEmitter.
// Nothing is simulated or drawn: a system holds its settings and the particles given to it.
namespace UnityEngine
{
    [RequireComponent(typeof(ParticleSystemRenderer))]
    public class ParticleSystem : Component
    {
        public float startLifetime = 5f;
        public float startRotation;
        public float playbackSpeed = 1f;
        bool emissionEnabled = true;
        float emissionRate = 10f;
        Particle[] particles = new Particle[0];

        public EmissionModule emission
        {
            get { return new EmissionModule(this); }
        }

        public int particleCount
        {
            get { return particles.Length; }
        }

        public int GetParticles(Particle[] dest)
        {
            int count = Mathf.Min(dest.Length, particles.Length);
            System.Array.Copy(particles, dest, count);
            return count;
        }

        public void SetParticles(Particle[] source, int size)
        {
            particles = new Particle[size];
            System.Array.Copy(source, particles, size);
        }

        // Writes through to its system, as Unity's module does.
        public struct EmissionModule
        {
            readonly ParticleSystem system;

            internal EmissionModule(ParticleSystem system)
            {
                this.system = system;
            }

            public bool enabled
            {
                get { return system.emissionEnabled; }
                set { system.emissionEnabled = value; }
            }

            public MinMaxCurve rate
            {
                get { return new MinMaxCurve(system.emissionRate); }
                set { system.emissionRate = value.constantMax; }
            }
        }

        // Constant mode only: constant and constantMax are the same value, as in Unity.
        public struct MinMaxCurve
        {
            public float constantMax;

            public MinMaxCurve(float constant)
            {
                constantMax = constant;
            }

            public float constant
            {
                get { return constantMax; }
                set { constantMax = value; }
            }

            public static implicit operator MinMaxCurve(float constant)
            {
                return new MinMaxCurve(constant);
            }
        }

        public struct Particle
        {
            public Vector3 position;
            public float lifetime;
        }
    }

    // Legacy particles (Unity 4 era).
    public struct Particle
    {
        public Vector3 position;
    }

    public class ParticleEmitter : Component
    {
        public Particle[] particles = new Particle[0];
    }
}
