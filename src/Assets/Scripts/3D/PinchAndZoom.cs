using UnityEngine;

public class PinchAndZoom : MonoBehaviour
{
    /// <summary>
    /// Wraps the Touch struct so GetTouch can return null when a finger is gone.
    /// </summary>
    class TouchClass
    {
        public Touch touch;
        public TouchClass(Touch touch)
        {
            this.touch = touch;
        }
    }

	private const float dampingSpeed = 5f;
    private const float pinchSpeedThreshold = 0.001f;

    static Vector3 touchPos1, touchPos2;
    static float lastDistance;
    static float lastDistanceTimestamp;

    static int register1 = -1, register2 = -1;
    public static bool hasChanged = false;

    public static float PinchVal { get; private set; }

    public void Update()
    {
        PinchVal = Handle();
        hasChanged = (PinchVal != 0);
    }

    static float Handle()
    {
        // Key zoom bypasses damping and touch tracking and returns a per-frame amount directly.
        if (Input.GetKey(KeyCode.T))
            return Time.deltaTime; //Zoom in (without mouse)

        if (Input.GetKey(KeyCode.G))
            return -Time.deltaTime;//Zoom out (without mouse)
        //Mouse Scroll code discarded. Do not use mouse scroll.

        if (lastDistanceTimestamp == Time.time)//Same frame
            return PinchVal;

		// Eases toward zero. At 60 fps each frame keeps about 92 percent of the value.
		PinchVal = Mathf.Lerp(PinchVal, 0, dampingSpeed * Time.deltaTime);

		// Snaps tiny values to zero so hasChanged goes false.
		if (Mathf.Abs(PinchVal) < pinchSpeedThreshold)
		{
			PinchVal = 0f;
		}

        //Register 1 and 2 are fingerIndexes for the touch. This makes sure that when multiple touches are detected, we don't go over the touch we registered first.
        if (register1 != -1 && register2 != -1)//We have two fingers, start comparing
        {
            var t1 = GetTouch(register1);
            var t2 = GetTouch(register2);

            if (t1 != null && t2 != null)//They both are valid (not removed but still there)
            {
                float dist = Vector3.Distance(t1.touch.position, t2.touch.position);
                // Distance as a fraction of screen width, so the value does not depend on
                // resolution. Fingers closing from 0.5 to 0.4 give +0.1.
                dist /= Screen.width;
                // Zero marks the first measured frame of a pair. Skipping it avoids a jump from
                // zero.
                if (lastDistance != 0)
                    PinchVal = lastDistance - dist;

				lastDistance = dist;
                lastDistanceTimestamp = Time.time;//Signify the instance it was written to stop camNode from resetting when called continiously.
            }
            else
            {
                //Touch is released
                if (t1 == null)
                    register1 = -1;
                if (t2 == null)
                    register2 = -1;

                // Resets so the next pair starts measuring fresh.
                lastDistance = 0;
            }

        }
        // Registration runs after measuring, so a new finger is measured from the next frame on.
        foreach (Touch touch in Input.touches)
        {
            //if two are active...don't register
            if (touch.phase == TouchPhase.Began)
            {
                // Fingers beyond the first two are ignored.
                if (register1 == -1)
                    register1 = touch.fingerId;
                else if (register2 == -1)
                    register2 = touch.fingerId;
            }
            if (touch.phase == TouchPhase.Ended)
            {
                if (touch.fingerId == register1)
                    register1 = -1;
                if (touch.fingerId == register2)
                    register2 = -1;

                lastDistance = 0;
            }
        }

        return PinchVal;
    }

    static TouchClass GetTouch(int idx)
    {
        foreach (Touch touch in Input.touches)
        {
            if (touch.fingerId == idx)
                return new TouchClass(touch);
        }
        return null;
    }
}
