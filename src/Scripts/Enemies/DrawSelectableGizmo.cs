using UnityEngine;

// Editor aid: draws a small sphere at a patrol waypoint (PatrolEnemy adds it) so that it can be picked in the scene view.
public class DrawSelectableGizmo : MonoBehaviour
{
    public float radius = 0.3f;

    void OnDrawGizmos()
    {
        Gizmos.DrawSphere(transform.position, radius);
    }
}
