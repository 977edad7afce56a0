/*
 * Turns a Layers enum value into its integer layer index by casting.
 */
using UnityEngine;


public static class Layer {

    public static int Get(Layers l)
    {
        return (int)l;
    }
}
