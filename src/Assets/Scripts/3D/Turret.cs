/*
 * Keeps a sprite either at its transform parent's origin or following an assigned parent object,
 * copying that parent's transparency. It destroys itself once the assigned parent is gone.
 */
using UnityEngine;

public class Turret : MonoBehaviour
{
    private SpriteRenderer renderer2D;

    [HideInInspector]
    public GameObject parent;
    private bool hasCustomParent = false;

    private void Start()
    {
        renderer2D = GetComponent<SpriteRenderer>();
        // This choice is made once at Start, so a parent assigned later is not seen.
        if (parent)
            hasCustomParent = true;
    }

    private void LateUpdate()
    {
        if (!hasCustomParent)
        {
            Extensions2D.ApplyParentTransparency(renderer2D, false);
            transform.localPosition = Vector3.zero;
        }
        else
        {
            // Unity's null check is true once the parent object has been destroyed.
            if (parent == null)
            {
                Destroy(this.gameObject);
                return;
            }
            Extensions2D.ApplyTransparency(renderer2D, parent.transform);
            transform.position = parent.transform.position;
        }
    }
}
