/// <summary>
/// Particle system kinds; only Normal is defined.
/// </summary>
public enum ParticleSystemType
{
    Normal = 0
}
