/*
 * Makes a sprite and/or particle system follow its parent every LateUpdate, which runs after all
 * Update calls. The sprite copies the parent's transparency through ApplyParentTransparency, using
 * multiplicator, hierarchy and reverseTransparency, and the flags can also copy the parent's tint,
 * glow colour or glow strength. An attached particle system scales its emission rate and its live
 * particles' lifetimes by the parent's transparency. Awake starts the sprite fully transparent,
 * and Start caches the base emission rate.
 */
using UnityEngine;

public class ParentTransparencyAdopter : MonoBehaviour
{
    private SpriteRenderer renderer2D;

    private ParticleSystem ps;
    private float standardEmission;

    public bool applyParentMaterial;

    private float lastTransparency;

    public bool fixedRotation;
    public bool fullyVisibleOrFullyTransparent;
    public bool reverseTransparency;
    public bool applyParentTint;
    public bool applyParentGlowStrength;
    public bool applyParentGlowColor;
    public bool deactivateAsSoonAsFullyVisible;

    public int hierarchy = 1;

    public float multiplicator= 1f;

    /// <summary>
    /// -1 means no baseline has been captured yet; the first capture stores this sprite's own glow
    /// strength, not the parent's.
    /// </summary>
    private float initialParentGlowStrength = -1f;

    protected virtual void Awake()
    {
        renderer2D = GetComponent<SpriteRenderer>();

        if (renderer2D)
        {
            renderer2D.ApplySharedMaterial();
            // Starts invisible, so nothing shows until LateUpdate first copies the parent's
            // transparency.
            renderer2D.SetTransparency(0f);
        }
    }

	void Start () 
    {
        if (applyParentMaterial)
        {
            renderer2D.material = transform.parent.GetComponent<SpriteRenderer>().sharedMaterial;
        }
        ps = GetComponent<ParticleSystem>();

        if (ps)
        {
            standardEmission = ps.emission.rate.constantMax;
        }
	}

    protected virtual void LateUpdate()
    {
        if (fixedRotation)
        {
            transform.rotation = Quaternion.identity;
        }

        if (renderer2D)
        {
            renderer2D.ApplyParentTransparency(multiplicator, hierarchy, reverseTransparency);

            if (fullyVisibleOrFullyTransparent && renderer2D.enabled)
            {
                renderer2D.SetTransparency(1f);
            }

            if (applyParentTint)
            {
                renderer2D.color = transform.parent.GetComponent<SpriteRenderer>().color;
            }

            if (applyParentGlowColor)
            {
                // If both tint flags are set, the glow colour overwrites the tint because it is
                // applied second.
                renderer2D.color = transform.parent.GetComponent<SpriteRenderer>().material.GetColor("_GlowColor");
            }

            if (applyParentGlowStrength)
            {
                float parentGlowStrength = transform.parent.GetComponent<SpriteRenderer>().sharedMaterial.GetFloat("_GlowStrength");
                float myGlowStrength = renderer2D.sharedMaterial.GetFloat("_GlowStrength");


                if (initialParentGlowStrength == -1f)
                {
                    initialParentGlowStrength = myGlowStrength;
                }
               
                // Materials change only when the two strengths differ. A parent value away from
                // the captured baseline is copied into an instanced material, and a parent back at
                // the baseline restores the shared material. Example: with a baseline of 0.2, a
                // parent at 0.6 sets this sprite to 0.6, and when the parent returns to 0.2 the
                // shared material is applied again.
                if (parentGlowStrength != myGlowStrength)
                {
                    if (parentGlowStrength != initialParentGlowStrength)
                    {
                        renderer2D.material.SetFloat("_GlowStrength", parentGlowStrength);
                    }
                    else
                    {
                        renderer2D.ApplySharedMaterial();
                    }
                }
            }

            if (deactivateAsSoonAsFullyVisible)
            {
                if (renderer2D.color.a == 1f)
                {
                    enabled = false;
                }
            }
        }

        if (ps)
        {
            float transparency = gameObject.GetParentTransparency();
            
            // Rewrites the particles only on frames where the transparency changed, because it
            // reads and writes every live particle.
            if (transparency != lastTransparency)
            {
                ps.SetEmissionRate(standardEmission * transparency);
                // changes the emission rate of particles on the go
                ParticleSystem.Particle[] parts = new ParticleSystem.Particle[ps.particleCount];
                ps.GetParticles(parts);

                for (int i = 0; i < parts.Length; i++)
                {
                    // Example: with startLifetime 2 and transparency 0.5, every live particle is
                    // left with 1 second of remaining lifetime.
                    parts[i].lifetime = ps.startLifetime * transparency;
                }

                GetComponent<ParticleSystem>().SetParticles(parts, parts.Length);
            }
            lastTransparency = transparency;
        }
	}
}
