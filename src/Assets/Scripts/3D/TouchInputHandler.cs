/*
 * Feeds input into the active MapDrag: the mouse, only in VR mode and with a fixed finger index of
 * 1, and every touch by its fingerId. It fires OnFingerReleased on each release.
 */
using UnityEngine;

public class TouchInputHandler : MonoBehaviour
{
	MapDrag mapDrag;
	public static TouchInputHandler instance = null;
    bool mouseClickedLastFrame;
    public static event Callback OnFingerReleased;

    void Start()
	{
        instance = this;
        // Starts with iOSDrag; AddComponent runs the new component's Awake right away, making it
        // MapDrag.instance.
        SetMapDrag(false);
	}

    public void SetMapDrag(bool value)
    {
        if (mapDrag)
            Destroy(mapDrag);

        if (value)
            mapDrag = gameObject.AddComponent<TVOSDrag>();
        else
            mapDrag = gameObject.AddComponent<iOSDrag>();
    }

    void Update()
    {
        if (Player.instance.VrMode)
        {
            Vector2 mouse = Input.mousePosition;
            // Presses are detected by comparing against last frame's button state, and a press is
            // ignored while an icon is clicked.
            if (!mouseClickedLastFrame && Input.GetMouseButton(0) && !IconHandler.AnyIconClicked)
                mapDrag.FingerDown(mouse, 1);
			if (mouseClickedLastFrame && Input.GetMouseButton(0))
				mapDrag.FingerDrag(mouse, 1);
            if (mouseClickedLastFrame && !Input.GetMouseButton(0))
            {
                mapDrag.FingerUp(mouse, 1);
                Utility.Trigger(OnFingerReleased);
            }

            mouseClickedLastFrame = Input.GetMouseButton(0);
        }
        foreach (Touch touch in UnityEngine.Input.touches)
        {
            if (touch.phase == TouchPhase.Began && !IconHandler.AnyIconClicked)
                mapDrag.FingerDown(touch.position, touch.fingerId);
            if (touch.phase == TouchPhase.Moved)
                mapDrag.FingerDrag(touch.position, touch.fingerId);
            // Canceled touches are released like ended ones, so the drag component frees its
            // finger.
            if (touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled)
            {
                mapDrag.FingerUp(touch.position, touch.fingerId);
                Utility.Trigger(OnFingerReleased);
            }
        }
    }
}
