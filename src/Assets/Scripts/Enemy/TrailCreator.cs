using UnityEngine;
using System.Collections.Generic;

// Records the recent path of its object (the trail behind shots and patrol enemies) as up to maxPoints positions.
// ResetTrail starts it anew: at once, or (afterThisFrame) at the end of this frame, after the object has jumped,
// as a patrol enemy does when its path starts over.
public class TrailCreator : MonoBehaviour
{
    public int maxPoints = 30;
    public float minPointDistance = 0.1f;

    public readonly List<Vector3> points = new List<Vector3>();
    bool resetPending;

    public void ResetTrail(bool afterThisFrame)
    {
        if (afterThisFrame)
            resetPending = true;
        else
            points.Clear();
    }

    void LateUpdate()
    {
        if (resetPending)
        {
            resetPending = false;
            points.Clear();
        }

        Vector3 position = transform.position;
        if (points.Count > 0 && Vector3.Distance(points[points.Count - 1], position) < minPointDistance)
            return;
        points.Add(position);
        if (points.Count > maxPoints)
            points.RemoveAt(0);
    }
}
