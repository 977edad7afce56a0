/*
 * Sorting layer names for SpriteRenderer.sortingLayerName; each must match a layer defined in the
 * project.
 */
using UnityEngine;

public static class SortingLayers {
    public static string Default = "Default",
        Shadows = "Shadows",
        Walls = "Walls",
        Foreground = "Foreground",
        Fog = "Fog",
        Gate = "Gate",
        GUI = "GUI";
}
