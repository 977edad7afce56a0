/*
 * Menu icon that toggles the joystick flip flag, saves it and mirrors itself by negating its x
 * scale and the base class's size targets. Its condition always returns false.
 */
using UnityEngine;

public class GamepadIcon : MenuIcon
{
	protected override void Start()
	{
		base.Start();
		if (SaveAndLoad.FlipJoysticks) Flip();
	}
	
	public override bool Condition()
	{
		return false;
	}

	public override void ButtonClicked()
	{
		MFIController.flipJoysticks = !MFIController.flipJoysticks;
		SaveAndLoad.Save();
		
		Flip();
	}

	void Flip()
	{
		transform.localScale = new Vector3(-transform.localScale.x, transform.localScale.y, transform.localScale.z);
		originalSize = new Vector3(-originalSize.x, originalSize.y, originalSize.z);
		targetIconSize = new Vector3(-targetIconSize.x, targetIconSize.y, targetIconSize.z);
	}
}
