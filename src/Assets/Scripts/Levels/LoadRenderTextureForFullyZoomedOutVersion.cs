/*
 * Holds a static instance; its zoom-back-in handler does nothing.
 */
using UnityEngine;

public class LoadRenderTextureForFullyZoomedOutVersion : MonoBehaviour
{
    public static LoadRenderTextureForFullyZoomedOutVersion instance;

    void Awake()
    {
        instance = this;
    }

    public void HandleOnZoomingBackIn(Vector3 worldPos)
    {
    }
}
