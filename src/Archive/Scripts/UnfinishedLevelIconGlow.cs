/*
 * Swaps the shared material on bounceGlow between two stored materials: reference while
 * highlighted, custom otherwise.
 */
using UnityEngine;
using UnityEngine.UI;

public class UnfinishedLevelIconGlow : MonoBehaviour
{
    public SpriteRenderer bounceGlow; // change glow and color with this renderer
    
    private Material reference;

    private Material custom;

    public Color glowColor = Color.gray;

    private void Start()
    {
    }

    public void SetHighlighted(bool value)
    {
        if (value)
        {
            // Assigning sharedMaterial swaps the material without creating a per-renderer copy.
            bounceGlow.sharedMaterial = reference;
        }
        else
        {
            bounceGlow.sharedMaterial = custom;
        }
    }
}
