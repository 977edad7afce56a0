/*
 * Spins and pulses a map object for spinDuration seconds: each frame scaleCurve sets the scale and
 * spinSpeedCurve weights a Z rotation. Afterwards only the scale is reset, so the object keeps its
 * final angle. OnDisable restores scale and position once DoAction has captured them.
 */
using System.Collections;
using UnityEngine;

public class Spin : MapAction
{

    public float spinDuration = 3.0f;
    public float spinSpeed = 50.0f;
    public AnimationCurve scaleCurve;
    public AnimationCurve spinSpeedCurve;

    Vector3 initialLocalScale;
    Vector3 initialLocalPosition;

    public override IEnumerator DoAction()
    {
        initialLocalScale = transform.localScale;
        initialLocalPosition = transform.localPosition;
        var progress = 0f;
        while (progress < 1.0f)
        {
            transform.localScale = scaleCurve.Evaluate(progress) * initialLocalScale;
            // The step is multiplied by deltaTime, so the angle turned per second doesn't depend
            // on frame rate.
            transform.Rotate(new Vector3(0f, 0f, spinSpeedCurve.Evaluate(progress) * spinSpeed * Time.deltaTime * 10.0f));
            yield return null;
            progress += Time.deltaTime / spinDuration;
        }
        transform.localScale = initialLocalScale;
    }

    protected override void OnDisable()
    {
        if (initialLocalScale != new Vector3())
        {
            transform.localScale = initialLocalScale;
            transform.localPosition = initialLocalPosition;
        }
    }
}
