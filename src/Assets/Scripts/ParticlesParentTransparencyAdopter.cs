/*
 * Each frame copies the parent SpriteRenderer's transparency into the alpha of this particle
 * renderer's material colour and keeps the RGB channels.
 */
using UnityEngine;

public class ParticlesParentTransparencyAdopter : MonoBehaviour
{
    private SpriteRenderer parentSR;
    private ParticleSystemRenderer renderer;

    private float currentTransparency = -1f;


    private void Awake()
    {
        renderer = GetComponent<ParticleSystem>().GetComponent<ParticleSystemRenderer>();
        parentSR = transform.parent.GetComponent<SpriteRenderer>();
    }

    private void Update()
    {
        float transparency = parentSR.GetTransparency();
        if (transparency != currentTransparency)
        {
            // Accessing material gives this renderer its own material instance, so other users of
            // the same material are not changed.
            Color col = renderer.material.color;
            col.a = transparency;
            renderer.material.color = col;
        }
    }
}
