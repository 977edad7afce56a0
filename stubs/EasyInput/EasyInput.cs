// Stand-in for the Easy Input asset (namespaces EasyInput and EasyInput.Core): touch-pad and Siri Remote
// events for tvOS. The host reports a finger on the remote's touch surface (EasyInputHelper.RemoteTouch each frame,
// RemoteTouchEnd on lifting); the stand-in raises the touch events and tells taps and swipes from the stroke.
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

        // A stroke shorter than quickTouchTime is a tap; one shorter than swipeTime that crosses swipeDistance of the
        // surface (-1..1 on each axis) is a swipe in its main direction.
        const float quickTouchTime = 0.2f, swipeTime = 0.5f, swipeDistance = 0.5f;
        static Vector2 strokeStart = EasyInputConstants.NOT_TOUCHING, strokeLast;
        static float strokeBegan;

        // For the host, every frame a finger is on the remote's surface: raises On_Touch at its point.
        public static void RemoteTouch(Vector2 position)
        {
            if (strokeStart == EasyInputConstants.NOT_TOUCHING)
            {
                strokeStart = position;
                strokeBegan = Time.time;
            }
            strokeLast = position;
            if (On_Touch != null)
                On_Touch(new InputTouch { currentTouchPosition = position });
        }

        // For the host, when the finger leaves the surface: raises On_TouchEnd, then On_SwipeDetected or On_QuickTouchEnd.
        public static void RemoteTouchEnd()
        {
            var touch = new InputTouch { currentTouchPosition = strokeLast };
            Vector2 stroke = strokeLast - strokeStart;
            float duration = Time.time - strokeBegan;
            strokeStart = EasyInputConstants.NOT_TOUCHING;
            if (On_TouchEnd != null)
                On_TouchEnd(touch);
            if (duration < swipeTime && stroke.magnitude >= swipeDistance)
            {
                if (Math.Abs(stroke.x) >= Math.Abs(stroke.y))
                    touch.swipeType = stroke.x > 0 ? EasyInputConstants.SWIPE_TYPE.Right : EasyInputConstants.SWIPE_TYPE.Left;
                else
                    touch.swipeType = stroke.y > 0 ? EasyInputConstants.SWIPE_TYPE.Up : EasyInputConstants.SWIPE_TYPE.Down;
                RaiseSwipe(touch);
            }
            else if (duration < quickTouchTime && On_QuickTouchEnd != null)
                On_QuickTouchEnd(touch);
        }

        // Also for the host: a swipe with no stroke.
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
