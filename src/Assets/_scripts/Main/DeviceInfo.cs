/*
 * Classifies the screen by its current pixel size each time ScreenSize is read.
 */
using UnityEngine;

// The size class of the device's screen.
public class DeviceInfo
{
	public enum ScreenSizeType
	{
		Small,
		Phone,
		Tablet
	}

	private const float phoneAspectRatio = 1.5f;
	private const int smallScreenShorterSide = 640;

	public ScreenSizeType ScreenSize
	{
		get
		{
			int shorter = Mathf.Min(Screen.width, Screen.height);
			int longer = Mathf.Max(Screen.width, Screen.height);
			// For example, 2048×1536 gives 1.33, under 1.5, so Tablet; 1920×1080 gives 1.78 with a
			// 1080 shorter side, so Phone.
			if ((float)longer / shorter < phoneAspectRatio)
				return ScreenSizeType.Tablet;
			return shorter <= smallScreenShorterSide ? ScreenSizeType.Small : ScreenSizeType.Phone;
		}
	}

	public override string ToString()
	{
		return "Device: " + Screen.width + "x" + Screen.height + ", screen size " + ScreenSize;
	}
}
