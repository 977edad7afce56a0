/*
 * Each frame after Update, copies the parent SpriteRenderer's alpha, scaled by multiplicator, into
 * this MeshRenderer's material colour and keeps its RGB. For example, a parent alpha of 0.5 with
 * multiplicator 2 gives 1.
 */
using UnityEngine;

public class MeshRendererParentTransparencyAdopter : ParentTransparencyAdopter
{
    private SpriteRenderer parentRenderer2D;
    private MeshRenderer myRenderer;

    protected override void Awake()
    {
        myRenderer = GetComponent<MeshRenderer>();
        parentRenderer2D = transform.parent.GetComponent<SpriteRenderer>();
        if (!parentRenderer2D)
        {
            Debug.LogError("Mesh parent transparency adopter must have a parent with a sprite renderer", this);
        }
    }

    protected override void LateUpdate()
    {
        var c = myRenderer.material.color;
        c.a = parentRenderer2D.color.a * multiplicator;
        myRenderer.material.color = c;
    }   
}
