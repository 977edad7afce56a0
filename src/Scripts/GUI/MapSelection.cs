/*
 * Turns each frame's pointer input on the level map into taps, holds and zoom requests. Update
 * reads a screen position from the VR controller, the editor mouse or the first touch. It records
 * when the press began and how far the map has scrolled since then, and picks CheckTouch or
 * CheckTouchAndHoldStill. Both hit-test screenPosition against layer 5 colliders. When zoomed in,
 * a hit raises clickEvent. When zoomed out, a tap hands a clamped local point to
 * ZoomOutToLevelSelectionCallback.
 */
using System;
using Overlays;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using UnityEngine.UI;

public class MapSelection : MonoBehaviour
{
	/// <summary>
	/// Seconds a finger must rest on a level icon before the hold counts as a tap.
	/// </summary>
	private const float touchTimerLevelIcon = 0.3f;
	public static MapSelection instance;
	public static event GameObjectCallback clickEvent;
	
	/// <summary>
	/// Input state from the previous frame, used to detect press and release edges.
	/// </summary>
	private bool touchLastFrame = false;
	private Vector3 screenPosition = Vector3.zero;

	[HideInInspector]
	public bool manualZoomOut = false;

	public LevelIcon _latestHighlight;

	/// <summary>
	/// Time.time at the start of the current press; -1 until the first press.
	/// </summary>
	private float touchBegin = -1f;
	/// <summary>
	/// Largest scroll offset since the press began; it only grows, so scrolling back to the start
	/// still counts as a drag.
	/// </summary>
	private Vector2 dragDelta = Vector2.zero;
	
	public bool checkTouchOnFingerDown = false;

	private Vector2 initialDragPosition;
	public event System.Action<LevelIcon> OnLatestHighlightChanged;
	
	public bool TouchThisFrame { get; private set; }
	
	
	private void Awake()
	{
		instance = this;
	}

	private Collider2D GetFingerTouchCollision()
	{
		Vector3 pos = MainScript.instance.mainCam.ScreenToWorldPoint(screenPosition);
		// Hit-test against layer 5 only.
		int mask = 1 << 5;
		Collider2D[] colliders = Physics2D.OverlapPointAll(pos, mask);
		if (colliders == null || colliders.Length == 0) return null;
		if (colliders.Length == 1) return colliders[0];

		// With overlaps, the first MenuIcon wins; otherwise the first collider is used.
		foreach (Collider2D coll in colliders)
			if (coll.GetComponent<MenuIcon>()) //we prioritize menu icons over level icons
				return coll;
		return colliders[0];
	}

	private void CheckTouch()
	{
		Collider2D coll = GetFingerTouchCollision();
		

		// Zoomed in, a hit becomes a click; zoomed out, fully or by manualZoomOut, the tap chooses
		// a zoom target instead.
		if (LevelSelectionCreator.Instance.FullyZoomedOut == false && manualZoomOut == false)
		{
			if (coll) Utility.Trigger(clickEvent, coll.gameObject);
		}
		else if (MainScript.instance.MenuControllable && (MainScript.instance.InTransition == false))
		{
			manualZoomOut = false;

			Utility.Log($"Zooming in {coll}");
			// manualZoomOut is already cleared, so a menu icon hit still ends the manual zoom-out
			// state.
			if (coll && coll.GetComponent<MenuIcon>())
				return;
			Vector3 zoomTarget = MainScript.instance.mainCam.ScreenToWorldPoint(screenPosition);

			// The world point goes into the menu's local space and is clamped by InPlayableArea
			// before zooming.
			zoomTarget = LevelSelectionCreator.Instance.menu.transform.InverseTransformPoint(zoomTarget);
			zoomTarget = LevelSelectionCreator.Instance.InPlayableArea(zoomTarget); 

			LevelSelectionCreator.Instance.ZoomOutToLevelSelectionCallback(zoomTarget);
		}
	}

	private void CheckTouchAndHoldStill()
	{
		Collider2D coll = GetFingerTouchCollision();
		
		if (!coll) return;
		// The LevelIcon sits on the collider's parent, not on the collider itself.
		if (!coll.transform.parent) return;
		LevelIcon icon = coll.transform.parent.GetComponent<LevelIcon>();
		if (!icon) return;

		icon.isTouched = true;
		// With a press at 2.0s, CheckTouch first runs at a frame after 2.3s and then runs every
		// following frame while held.
		if (Time.time - touchBegin > touchTimerLevelIcon) CheckTouch();
	}
	
	public LevelIcon LatestHighlight {
		get { return _latestHighlight; }
		private set {
			// Setting the same icon again raises no event.
			if (value != _latestHighlight)
			{
				_latestHighlight = value;
				if (OnLatestHighlightChanged != null) 
					OnLatestHighlightChanged(_latestHighlight);
			}
		}
	}

	private void Update()
	{
		
		
		// The map takes no input during gameplay or while the menu is shown.
		if (MainScript.instance.InGame)
		{
			return;
		}

		Vector3 viewportPos = Vector3.zero;

		bool isGettingInput;
		bool isVRMode = Player.instance.VrMode;
		if (MainScript.instance.showMenu)
			return;
		if (isVRMode) 
		{
			// VR gives a viewport position, which is turned into pixels; the press state comes
			// from mouse button 0.
			PlayerVRController.instance.HandleInput(ref screenPosition, ref viewportPos);
			isGettingInput = Input.GetMouseButton(0);
			screenPosition = MainScript.instance.mainCam.ViewportToScreenPoint(viewportPos);
		}
		else if (MainScript.instance.testInEditor)
		{
			isGettingInput = InputWrapper.GetMouseButton(0);
			screenPosition = Input.mousePosition;


		}
		else
		{
			// Without a touch, screenPosition keeps its last value, so the release check below
			// hits the spot where the finger lifted.
			isGettingInput = Input.touches.Length > 0;
			if (isGettingInput)
				screenPosition = Input.touches[0].position;
		}

		// Rising edge: remember the start time and the scroll position to measure drag from.
		if (isGettingInput && !touchLastFrame)
		{
			touchBegin = Time.time;
			TouchThisFrame = true;
			initialDragPosition = MapDrag.instance.CurrentScroll;
		}
		else
		{
			TouchThisFrame = false;
		}
		
		if (isGettingInput)
		{
			if ((MapDrag.instance.CurrentScroll - initialDragPosition).sqrMagnitude > dragDelta.sqrMagnitude)
			{
				dragDelta = MapDrag.instance.CurrentScroll - initialDragPosition;
			}
				
				
			float dragThreshold = 0.02f;
			
			// 1000 is far above any drag, so the hold path always runs here.
			if (LevelSelectionCreator.Instance.InTutorialLevels || Player.instance.VrMode)
				dragThreshold = 1000; //disable "drag to scroll" when in vr or tutorial
			
			// If checkTouchOnFingerDown is set, CheckTouch runs every held frame; otherwise the
			// hold path runs only while the drag stays small.
			if (checkTouchOnFingerDown) CheckTouch();
			else if (dragDelta.magnitude < dragThreshold) CheckTouchAndHoldStill();
		}

		//get sure to allow touch when zoomed out
		if (LevelSelectionCreator.Instance.FullyZoomedOut && PinchAndZoom.PinchVal < 0)
		{
			screenPosition = Utility.GetCenterOfAllTouches();
			CheckTouch();
		}

		//And also with button presses on tvos (when zoomed out we actually need to call that code)
		if (TVOSController.ClickDown && (LevelSelectionCreator.Instance.IsZooming == LevelSelectionCreator.Zooming.None) && LevelSelectionCreator.Instance.FullyZoomedOut && !GUIContainer.mainGUIContainer.menuCalled)
		{
			// Choose the tvOS click point in this order: the full-zoom highlight, then the latest
			// highlight, then the VR pointer, then the screen centre.
			if (FullZoomOutHighlight.instance)
			{
				screenPosition = MainScript.instance.mainCam.WorldToScreenPoint(FullZoomOutHighlight.instance.transform.position);
			}
			else if (LatestHighlight != null && MainScript.instance.isTVOS)
				screenPosition = MainScript.instance.mainCam.WorldToScreenPoint(LatestHighlight.transform.position);
			else if (isVRMode) 
			{
				PlayerVRController.instance.HandleInput(ref screenPosition, ref viewportPos);
				screenPosition = MainScript.instance.mainCam.ViewportToScreenPoint(viewportPos);
			}
			else 
				screenPosition = new Vector2(Screen.width / 2, Screen.height / 2); //otherwise touch dead center
			
			
			CheckTouch();
			
		}
		
		// handle no longer touching screen
		if (!isGettingInput && touchLastFrame && (dragDelta.magnitude < 0.02f) && !checkTouchOnFingerDown) CheckTouch();
		
		
		// Reset only after the release check, which still needs this press's drag.
		if (!isGettingInput && touchLastFrame)
			dragDelta = Vector2.zero;
		
		touchLastFrame = isGettingInput;
		
		
		

	}

	void DropHighlight()
	{
		if (LatestHighlight != null)
		{
			LatestHighlight.Highlight(false);
			LatestHighlight = null;
		}
	}

	/// <summary>
	/// Takes the level nearest the virtual or real camera; an index missing from levelIcons leaves
	/// the highlight as it is.
	/// </summary>
	private void HighlightClosestLevel()
	{
		int iClosestLevel = -1;
		if (LevelSelectionCreator.UseVirtualCameraOnTVOS)
		{
			iClosestLevel = LevelSelectionCreator.Instance.GetLevelClosestToVirtualCamera(false);
		}
		else
		{
			iClosestLevel = LevelSelectionCreator.Instance.GetLevelClosestToCamera(false);
		}

		if (LevelSelectionCreator.Instance.levelIcons.ContainsKey(iClosestLevel))
		{
			LevelIcon icon = LevelSelectionCreator.Instance.levelIcons[iClosestLevel];

			if (icon != LatestHighlight)
			{
				if (LatestHighlight != null)
					LatestHighlight.Highlight(false);
				// The sound plays only when the highlight moves to a different icon.
				if (icon)
					AudioManager.instance.PlaySound(SoundEvents.uiHighlightChange);
			}

			LatestHighlight = icon;
			
			icon.Highlight(true);
		}
	}
}
