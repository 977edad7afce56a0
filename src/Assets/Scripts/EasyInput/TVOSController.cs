/*
 * Offers the same button properties as SiriRemote, but click and menu always report false and play
 * is forwarded to SiriRemote. On first use of the class it subscribes to quick-touch-end events
 * and stores each tap's time in quickTouch.
 */
using UnityEngine;

public static class TVOSController {
	public static bool Click {
		get { return false; }
	}
	
	static float quickTouch = -1.0f;
	/// <summary>
	/// A static constructor runs once, before the first member access, so the tap handler is
	/// registered lazily.
	/// </summary>
	static TVOSController() {
		EasyInput.Core.EasyInputHelper.On_QuickTouchEnd += OnTap;
		Debug.Log("Register quick tap");
	}

	
	private static void OnTap(EasyInput.Core.InputTouch touch) {
		quickTouch = Time.time;

        Debug.Log("quick tap");
	}
	
	public static bool ClickDown {
		get {
			return false;
		}
	}
	
	public static bool MenuClick {
		get { return false; }
	}
	
	public static bool MenuClickDown {
		get { return false; }
	}
	
	public static bool PlayClick {
		get { return SiriRemote.PlayClick; }
	}
	
	public static bool PlayClickDown {
		get { return SiriRemote.PlayClickDown; }
	}

	public static bool tapAsClick;
}
