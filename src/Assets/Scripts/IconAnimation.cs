/*
 * Spins a sprite about its Z axis and pulses its material's _GlowStrength along a sine wave. Each
 * object picks its own spin and pulse speeds once, at start.
 */
using UnityEngine;

public class IconAnimation : MonoBehaviour {

    float rotationSpeed;
    public float maxRotationSpeed = 10;
    public float minRotationSpeed = -10;

    float sinusSpeed;
    public float maxSinusSpeed = 1.5f;
    public float minSinusSpeed = 0.5f;

    public float maxGlow = 1.1f;
    public float minGlow = 0.9f;

    public float multiplicator = 1;

    SpriteRenderer renderer2D;

    void Start () {
        rotationSpeed = Mathf.Lerp(minRotationSpeed, maxRotationSpeed, Random.Range(0, 1f));
        sinusSpeed = Mathf.Lerp(minSinusSpeed, maxSinusSpeed, Random.Range(0, 1f));

        renderer2D = GetComponent<SpriteRenderer>();
    }

    void Update () {
        transform.Rotate(new Vector3(0, 0, rotationSpeed * Time.deltaTime));

        // The sine is mapped to 0..1 and then into minGlow..maxGlow. For example, a value of 0.5
        // gives 1.0 with the defaults, before multiplicator scales it.
        float glow = Mathf.Sin(Time.time * sinusSpeed) * 0.5f + 0.5f;
        glow = glow * (maxGlow - minGlow) + minGlow;

        glow = glow * multiplicator;

        renderer2D.material.SetFloat("_GlowStrength", glow);
    }
}
