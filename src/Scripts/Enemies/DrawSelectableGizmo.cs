/*
 * Draws a sphere of the given radius at the object in the editor.
 */
using UnityEngine;

public class DrawSelectableGizmo : MonoBehaviour
{
	public float radius = 0.3f;

	void OnDrawGizmos()
	{
		Gizmos.DrawSphere(transform.position, radius);
	}
}
