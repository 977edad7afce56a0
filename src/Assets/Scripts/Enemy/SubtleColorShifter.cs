/*
 * Pulses the material's _GlowColor towards shiftColor on a sine wave in game time. It keeps
 * following colours that other code sets.
 */
using UnityEngine;

public class SubtleColorShifter : MonoBehaviour
{
    public Color shiftColor = Color.white;
    public float amount = 0.15f;
    public float speed = 1;

    Material material;
    Color baseColor;
    Color lastColor;
    float time;

    void Start()
    {
        material = GetComponent<Renderer>().material;
        baseColor = lastColor = material.GetColor("_GlowColor");
    }

    void Update()
    {
        Color current = material.GetColor("_GlowColor");
        // A colour that differs from the last one written was set elsewhere and becomes the new
        // base.
        if (current != lastColor)
            baseColor = current;

        time += MainScript.instance.CurrentDeltaTime * speed;
        // The sine is mapped to 0..1, so the blend runs from 0 to amount, for example 0 to 0.15.
        lastColor = Color.Lerp(baseColor, shiftColor, amount * (Mathf.Sin(time) * 0.5f + 0.5f));
        material.SetColor("_GlowColor", lastColor);
    }
}
