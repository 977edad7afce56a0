/*
 * Snaps this object's x scale to a whole-number ratio with its y scale, so the strip's length
 * stays a whole number of tiles. It then passes the matching tile count to the tile renderer's
 * material as _TilingX through a reused MaterialPropertyBlock.
 */
using UnityEngine;

public class UpdateUVs : MonoBehaviour {

    private bool lastSelection;
    public SpriteRenderer tileRenderer;
    private MaterialPropertyBlock materialProperty;

	void Awake ()
    {
        UpdateTiling();
	}

    void OnEnable()
    {
        UpdateTiling();
    }

    public void UpdateTiling()
    {
        float unitWidth = tileRenderer.transform.localScale.x;
        // With unitWidth 1 and scale (3.4, 2), round(1.7) = 2 times 2 gives an x scale of 4 and
        // tilingX 2.
        float calculatedRoundedScaleX = Mathf.Round(transform.localScale.x * unitWidth / transform.localScale.y) * transform.localScale.y;
        transform.localScale = new Vector3(calculatedRoundedScaleX / unitWidth, transform.localScale.y, transform.localScale.z);
        var tilingX = (int)(transform.localScale.x / transform.localScale.y) * unitWidth;

        if (materialProperty == null)
        {
            materialProperty = new MaterialPropertyBlock();
        }

        // Clearing first keeps values set on earlier calls from carrying over.
        materialProperty.Clear();
        materialProperty.SetTexture("_MainTex", tileRenderer.sprite.texture);
        materialProperty.SetFloat("_TilingX", tilingX);
        tileRenderer.SetPropertyBlock(materialProperty);
    }
}
