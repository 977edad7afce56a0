/*
 * Exposes the remote's click, menu and play buttons as joystick key codes. Each has a held variant
 * (GetKey) and a pressed-this-frame variant (GetKeyDown).
 */
using UnityEngine;

public static class SiriRemote {
    /// <summary>
    /// The click code is the same as MFIController.A, and the play code is the same as
    /// MFIController.X.
    /// </summary>
    public const KeyCode ClickButton = KeyCode.JoystickButton14;
	public const KeyCode menuButton = KeyCode.JoystickButton0;
	public const KeyCode playButton = KeyCode.JoystickButton15;
	
	public static bool Click {
		get { return Input.GetKey(ClickButton); }
	}
	
	public static bool ClickDown {
		get { return Input.GetKeyDown(ClickButton); }
	}

	public static bool MenuClick
	{
		get { return Input.GetKey(menuButton); }
	}

	public static bool MenuClickDown
	{
		get { return Input.GetKeyDown(menuButton); }
	}

	public static bool PlayClickDown
	{
		get { return Input.GetKeyDown(playButton); }
	}

	public static bool PlayClick
	{
		get { return Input.GetKey(playButton); }
	}
}
