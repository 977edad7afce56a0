/*
 * Reads a game controller: fixed joystick button codes, and two analog sticks whose left and right
 * roles swap with a saved flip setting. D-pad left and right come either from a button press or
 * from holding a stick fully sideways. A held stick acts as repeated presses, at most one every
 * 0.4 seconds, tracked by static timestamps that all callers share.
 */
using UnityEngine;

public static class MFIController {
	//buttons
	public const KeyCode
		A = KeyCode.JoystickButton14,
		 B = KeyCode.JoystickButton13,
		 X = KeyCode.JoystickButton15,
		 Y = KeyCode.JoystickButton12;
	
	public const float mapDragSpeed = 10.0f;
	const float minPressInterval = 0.4f;
	static float lastPressDPadLeft = -1.0f;
	static float lastPressDPadRight = -1.0f;

	static float KeyValue (KeyCode key) {
		return Input.GetKey(key) ? 1.0f : 0.0f;
	}
	
	/// <summary>
	/// True when any axis of either stick reads nonzero.
	/// </summary>
	public static bool ControllerAxisPushed {
		get {
			return ControllerAxis1.x != 0 || ControllerAxis1.y != 0 || ControllerAxis2.x != 0 || ControllerAxis2.y != 0;
		}
	}
	public static bool flipJoysticks {
		get { return SaveAndLoad.FlipJoysticks; }
		set { SaveAndLoad.FlipJoysticks = value; }
	}
	public static Vector2 ControllerAxis1 {
		get {
			return flipJoysticks ? ControllerAxis_Right : ControllerAxis_Left;
		}
	}
	public static Vector2 ControllerAxis2 {
		get {
			return flipJoysticks ? ControllerAxis_Left : ControllerAxis_Right;
		}
	}
	
	static Vector2 ControllerAxis_Left {
		get {
			Vector2 inputAxis = Vector2.zero;
			if (Input.GetAxis("Horizontal") != 0 || Input.GetAxis("Vertical") != 0)
				inputAxis = new Vector2(Input.GetAxis("Horizontal"), Input.GetAxis("Vertical"));
			return inputAxis;
		}
	}
	
	static Vector2 ControllerAxis_Right {
		get {
			Vector2 inputAxis = Vector2.zero;
			if (Input.GetAxis("Horizontal2") != 0 || Input.GetAxis("Vertical2") != 0)
				inputAxis = new Vector2(Input.GetAxis("Horizontal2"), Input.GetAxis("Vertical2"));
			return inputAxis;
		}
	}

	public static bool DpadLeft () {
	    if (Input.GetKeyDown(KeyCode.JoystickButton7))
			return true;
		// Only a full deflection of exactly -1 counts, so partial pushes never fire.
		if (ControllerAxis1.x == -1 || ControllerAxis2.x == -1)
		{
			// Example: holding left fires at t=5.0, then returns false until t passes 5.4, when it
			// fires again.
			if (Time.time - lastPressDPadLeft > minPressInterval) {
				lastPressDPadLeft = Time.time;
				return true;
			}
		}
		// Releasing both sticks resets the timestamp to -1, so the next push fires at once.
		if (ControllerAxis1.x != -1 && ControllerAxis2.x != -1)
			lastPressDPadLeft = -1;
		return false;
	}

	public static bool DpadRight()
	{
		if (Input.GetKeyDown(KeyCode.JoystickButton5))
			return true;
		// Mirrors DpadLeft with +1 and its own timestamp.
		if (ControllerAxis1.x == 1 || ControllerAxis2.x == 1)
		{
			if (Time.time - lastPressDPadRight > minPressInterval) {
				lastPressDPadRight = Time.time;
				return true;
			}
		}
		if (ControllerAxis1.x != 1 && ControllerAxis2.x != 1)
			lastPressDPadRight = -1;
		return false;
	}

	public static bool L2 () {
		return Input.GetKey(KeyCode.JoystickButton10);
	}

	public static bool R2 () {
		return Input.GetKey(KeyCode.JoystickButton11);
	}
}
