/*
 * Each frame copies the alpha of the parent's SpriteRenderer onto this TextMesh's colour, so the
 * text fades with its parent sprite.
 */
using UnityEngine;

public class TextApplyParentTransparency : MonoBehaviour {

    private SpriteRenderer parent;
    private TextMesh tm;

	void Start ()
    {
        parent = transform.parent.GetComponent<SpriteRenderer>();
        tm = GetComponent<TextMesh>();
	}

    void Update ()
    {
        float a = parent.color.a;
        Color col = tm.color;
        col.a = a;
        tm.color = col;
	}
}
