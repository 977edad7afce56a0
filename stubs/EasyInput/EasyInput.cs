// Stand-in for the Easy Input asset (namespaces EasyInput and EasyInput.Core): touch-pad and Siri Remote
// events for tvOS. No device feeds it; the host raises the events with EasyInputHelper.Raise*.
using System;
using UnityEngine;

namespace EasyInput
{
    public enum Button
    {
        PAD_CLICK
    }
}

namespace EasyInput.Core
{
    public static class EasyInputConstants
    {
        public static readonly Vector2 NOT_TOUCHING = new Vector2(-999f, -999f);

        public enum SWIPE_TYPE
        {
            Up,
            Down,
            Left,
            Right
        }

        public enum AXIS
        {
            XAxis,
            YAxis
        }

        public enum CLICK_TYPE
        {
            DoublePress
        }
    }

    public class InputTouch
    {
        public Vector2 currentTouchPosition;
        public EasyInputConstants.SWIPE_TYPE swipeType;
    }

    public class ButtonClick
    {
        public Button button;
        public EasyInputConstants.CLICK_TYPE clickType;
    }

    public static class EasyInputHelper
    {
        public static bool useInputAxis;

        public static event Action<InputTouch> On_Touch;
        public static event Action<InputTouch> On_TouchEnd;
        public static event Action<InputTouch> On_QuickTouchEnd;
        public static event Action<InputTouch> On_SwipeDetected;

        // For the host: each raises one event with the given touch.
        public static void RaiseTouch(InputTouch touch)
        {
            if (On_Touch != null)
                On_Touch(touch);
        }

        public static void RaiseTouchEnd(InputTouch touch)
        {
            if (On_TouchEnd != null)
                On_TouchEnd(touch);
        }

        public static void RaiseQuickTouchEnd(InputTouch touch)
        {
            if (On_QuickTouchEnd != null)
                On_QuickTouchEnd(touch);
        }

        public static void RaiseSwipe(InputTouch touch)
        {
            if (On_SwipeDetected != null)
                On_SwipeDetected(touch);
        }
    }

    public static class EasyInputUtilities
    {
        // The horizontal and vertical values placed on the chosen axes of a vector.
        public static Vector3 getControllerVector3(float horizontal, float vertical, EasyInputConstants.AXIS horizontalAxis, EasyInputConstants.AXIS verticalAxis)
        {
            return OnAxis(horizontalAxis, horizontal) + OnAxis(verticalAxis, vertical);
        }

        static Vector3 OnAxis(EasyInputConstants.AXIS axis, float value)
        {
            return axis == EasyInputConstants.AXIS.XAxis ? new Vector3(value, 0f, 0f) : new Vector3(0f, value, 0f);
        }
    }
}
