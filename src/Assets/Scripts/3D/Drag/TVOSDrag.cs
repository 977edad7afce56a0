/*
 * Turns finger moves into map scroll. Positions are normalized to screen fractions, and each move
 * adds its delta, scaled by a curve evaluated at that delta's speed per second.
 */
using UnityEngine;

public class TVOSDrag : MapDrag
{
    Vector2 lastPosition;
    int idx = -1;

    public override bool IsBeingDragged()
    {
        return idx != -1;
    }

    Vector2 Normalize(Vector2 screenPos)
    {
        return new Vector2(screenPos.x / Screen.width, screenPos.y / Screen.height);
    }

    public override void FingerDown(Vector2 screenPosition, int idx)
    {
        lastPosition = Normalize(screenPosition);
        this.idx = idx;
    }

    public override void FingerDrag(Vector2 screenPosition, int idx)
    {
        Vector2 position = Normalize(screenPosition);
        Vector2 newValue = position - lastPosition;
        // The curve is sampled at normalized speed: a 0.01 step over a 0.016 s frame evaluates it
        // at 0.625.
        newValue *= Globals.instance.tvosMapMovementCurve.Evaluate(newValue.magnitude / Time.deltaTime);

        // lastPosition still advances while disabled, so re-enabling does not add the distance
        // moved in the meantime.
        if (enabled)
            CurrentScroll += newValue;
        lastPosition = position;
        this.idx = idx;
    }

    public override void FingerUp(Vector2 screenPosition, int idx)
    {
        this.idx = idx;
    }
}
