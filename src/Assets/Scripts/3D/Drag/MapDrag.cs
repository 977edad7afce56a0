/*
 * Abstract base for map dragging. Subclasses turn finger down, drag and up events into an
 * accumulated CurrentScroll, and Awake stores the most recently woken one as the static instance.
 */
using UnityEngine;

public abstract class MapDrag : MonoBehaviour
{
	public static MapDrag instance = null;
    public abstract bool IsBeingDragged();

    public abstract void FingerDown(Vector2 screenPosition, int idx);
	public abstract void FingerDrag(Vector2 screenPosition, int idx);
	public abstract void FingerUp(Vector2 screenPosition, int idx);
    public Vector2 CurrentScroll { get; protected set; }

    protected void Awake()
    {
        instance = this;
    }
}
