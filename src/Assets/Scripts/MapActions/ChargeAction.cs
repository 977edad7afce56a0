/*
 * Plays a charge animation on a map object: over spinDuration seconds scaleCurve scales it and
 * chargeCurve moves it toward a point movementScale units along its own up axis, then scale and
 * position snap back. OnDisable restores the captured values, so disabling it mid-charge leaves no
 * offset.
 */
using System.Collections;
using UnityEngine;

public class ChargeAction : MapAction
{

    public float spinDuration = 3.0f;
    public float spinSpeed = 50.0f;
    public AnimationCurve scaleCurve;
    public AnimationCurve chargeCurve;
    public float movementScale = 3.0f;

    Vector3 initialLocalScale;
    Vector3 initialLocalPosition;

    public override IEnumerator DoAction()
    {
        initialLocalScale = transform.localScale;
        initialLocalPosition = transform.localPosition;
        // The point is built in this object's space, taken to world space, then into the parent's
        // space, so it can be lerped against localPosition.
        var targetLocalPosition = transform.parent.InverseTransformPoint(transform.TransformPoint(new Vector3(0.0f, movementScale, 0.0f)));
        
        var progress = 0f;
        while (progress < 1.0f)
        {
            transform.localScale = scaleCurve.Evaluate(progress) * initialLocalScale;
            transform.localPosition = Vector3.Lerp(initialLocalPosition, targetLocalPosition, chargeCurve.Evaluate(progress));
            yield return null;
            progress += Time.deltaTime / spinDuration;
        }
        transform.localScale = initialLocalScale;
        transform.localPosition = initialLocalPosition;
    }

    protected override void OnDisable()
    {
        // A zero initialLocalScale means DoAction never captured values, so nothing is restored.
        if (initialLocalScale != new Vector3())
        {
            transform.localScale = initialLocalScale;
            transform.localPosition = initialLocalPosition;
        }
    }
}
