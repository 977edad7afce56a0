/*
 * Debug settings menu for builds not on the master branch. Start fills a list of entries, each
 * pairing a label with a Value callback and a Callback. Value reports a current static setting as
 * text, and Callback flips or cycles that setting. Vertical swipes move menuPosition through the
 * list with wraparound, and the exit entry clears the static showMenu flag. On the master branch,
 * Start returns before building anything and the swipe handler is never attached.
 */
using UnityEngine;
using System.Collections.Generic;
using EasyInput.Core;
using System;

public class TVOSDebugMenu : MonoBehaviour {
    private const float waitTime = 2;
    private float clickDuration;

    private const int height = 30;

    /// <summary>
    /// Static flag; within this class, only the exit entry writes it, setting it to false.
    /// </summary>
    public static bool showMenu = false;

    /// <summary>
    /// One menu entry: text is the label, and Value, when set, supplies the text shown after it.
    /// </summary>
    class TVOSGUIButton {
        public bool selected;
        public string text;
        public delegate string TextCallback();
        public Callback Callback;
        public TextCallback Value;
    }

	List<TVOSGUIButton> buttons = new List<TVOSGUIButton>();
	GUIStyle debugStyle;
    float lastCall = -1f;

    /// <summary>
    /// True on every branch except Master; Start and Update both return early when it is false.
    /// </summary>
    bool IsActive {
        get {
            return Branch.gitBranch != GitBranch.Master;
        }
    }
	
    void Start () {
        if (!IsActive) {
            return;
        }

        // The same local is reused for every entry; the lambdas touch only static fields, so
        // nothing depends on which object button holds later.
        TVOSGUIButton button = new TVOSGUIButton();
        button.text = "touch release: ";
        button.Value = () => {
            return PlayerTVOSController.touchReleasePausesGame.ToString();
        };
        // Each Callback changes a static field in place, so the change applies wherever that field
        // is read.
        button.Callback = () => {
            PlayerTVOSController.touchReleasePausesGame = !PlayerTVOSController.touchReleasePausesGame;
        };

        buttons.Add(button);

        button = new TVOSGUIButton();
        button.text = "tap: ";
        button.Value = () => {
            return TVOSController.tapAsClick.ToString();
        };
        button.Callback = () => {
            TVOSController.tapAsClick = !TVOSController.tapAsClick;
        };

        buttons.Add(button);

        button = new TVOSGUIButton();
        button.text = "menu zooms out: ";
        button.Value = () => {
            return TVOSMenu.menuClickZoomsOut.ToString();
        };
        button.Callback = () => {
            TVOSMenu.menuClickZoomsOut = !TVOSMenu.menuClickZoomsOut;
        };

        buttons.Add(button);

        button = new TVOSGUIButton();
        button.text = "flip joystick buttons: ";
        button.Value = () => {
            return MFIController.flipJoysticks.ToString();
        };
        button.Callback = () => {
            MFIController.flipJoysticks = !MFIController.flipJoysticks;
        };

        buttons.Add(button);

        button = new TVOSGUIButton();
        button.text = "show home icon: ";
        button.Value = () => {
            return HomeIcon.showHomeIconsInGeneral.ToString();
        };
        button.Callback = () => {
            HomeIcon.showHomeIconsInGeneral = !HomeIcon.showHomeIconsInGeneral;
        };

        buttons.Add(button);

        button = new TVOSGUIButton();
        button.text = "Momentum: ";
        button.Value = () => {
            return PlayerTVOSController.MomentumMode.ToString();
        };
        button.Callback = () => {
            // Cycles through the enum by the count of its names, so after the last value it
            // returns to the first; this needs the values to run 0..n-1.
            PlayerTVOSController.MomentumMode = (PlayerTVOSController.Momentum)(((int)PlayerTVOSController.MomentumMode + 1) % System.Enum.GetNames(typeof(PlayerTVOSController.Momentum)).Length);
        };

        buttons.Add(button);

        button = new TVOSGUIButton();
        button.text = "Control type: ";
        button.Value = () => {
            return PlayerTVOSController.movementType.ToString();
        };
        button.Callback = () => {
            PlayerTVOSController.movementType = (PlayerTVOSController.MovementTypes)(((int)PlayerTVOSController.movementType + 1) % System.Enum.GetNames(typeof(PlayerTVOSController.MovementTypes)).Length);
        };

        buttons.Add(button);

        button = new TVOSGUIButton();
        button.text = "unlock all";
        // Action-only entries return an empty string, so only the label shows.
        button.Value = () => {
            return string.Empty;
        };
        button.Callback = () => {
            // Calls MainScript.UnlockAllLevels directly, with no confirmation step.
            MainScript.instance.UnlockAllLevels();
        };

        buttons.Add(button);

        button = new TVOSGUIButton();
        button.text = "reset all";
        button.Value = () => {
            return string.Empty;
        };
        button.Callback = () => {
            MainScript.instance.DeleteSaves();
        };

        buttons.Add(button);

        button = new TVOSGUIButton();
        button.text = "flip map movement: ";
        button.Value = () => {
            return LevelSelectionCreator.flipMapMovementOnTVOS.ToString();
        };
        button.Callback = () => {
            LevelSelectionCreator.flipMapMovementOnTVOS = !LevelSelectionCreator.flipMapMovementOnTVOS;
        };

        buttons.Add(button);

        button = new TVOSGUIButton();
        button.text = "use input axis: ";
        button.Value = () => {
            return EasyInput.Core.EasyInputHelper.useInputAxis.ToString();
        };
        button.Callback = () => {
            EasyInput.Core.EasyInputHelper.useInputAxis = !EasyInput.Core.EasyInputHelper.useInputAxis;
        };

        buttons.Add(button);

        button = new TVOSGUIButton();
        button.text = "duplicate speed: ";
        button.Value = () => {
            // Speed 1000 reads as FALSE and anything else as TRUE; the toggle switches 1000 to
            // 2000 and any other value back to 1000.
            return PlayerTVOSController.tvosSpeed == 1000 ? "FALSE" : "TRUE";
        };
        button.Callback = () => {
            PlayerTVOSController.tvosSpeed = PlayerTVOSController.tvosSpeed == 1000 ? 2000 : 1000;
        };

        buttons.Add(button);

        button = new TVOSGUIButton();
        button.text = "virtual Camera: ";
        button.Value = () => {
            return LevelSelectionCreator.UseVirtualCameraOnTVOS.ToString();
        };
        button.Callback = () => {
            LevelSelectionCreator.UseVirtualCameraOnTVOS = !LevelSelectionCreator.UseVirtualCameraOnTVOS;
        };

        buttons.Add(button);

        button = new TVOSGUIButton();
        button.text = "show virtual camera position: ";
        button.Value = () => {
            return LevelSelectionCreator.showSelectorOnVirtualCamera.ToString();
        };
        button.Callback = () => {
            LevelSelectionCreator.showSelectorOnVirtualCamera = !LevelSelectionCreator.showSelectorOnVirtualCamera;
        };

        buttons.Add(button);

        button = new TVOSGUIButton();
        button.text = "jump on release: ";
        button.Value = () => {
            return LevelSelectionCreator.jumpToClosestLevelOnRelease.ToString();
        };
        button.Callback = () => {
            LevelSelectionCreator.jumpToClosestLevelOnRelease = !LevelSelectionCreator.jumpToClosestLevelOnRelease;
        };

        buttons.Add(button);

        button = new TVOSGUIButton();
        button.text = "jump to closest level in general: ";
        button.Value = () => {
            return LevelSelectionCreator.virtualCameraJumpsToClosestLevel.ToString();
        };
        button.Callback = () => {
            LevelSelectionCreator.virtualCameraJumpsToClosestLevel = !LevelSelectionCreator.virtualCameraJumpsToClosestLevel;
        };

        buttons.Add(button);

        button = new TVOSGUIButton();
        button.text = "Show little circle: ";
        button.Value = () => {
            return TVOSHighlight.isEnabled.ToString();
        };
        button.Callback = () => {
            TVOSHighlight.isEnabled = !TVOSHighlight.isEnabled;
        };

        buttons.Add(button);

        button = new TVOSGUIButton();
        button.text = "Show debug sphere: ";
        button.Value = () => {
            return PlayerTVOSController.useDebugSphere.ToString();
        };
        button.Callback = () => {
            PlayerTVOSController.useDebugSphere = !PlayerTVOSController.useDebugSphere;
        };

        buttons.Add(button);

        button = new TVOSGUIButton();
        button.text = "exit";
        // The exit entry has no Value, so code reading Value must allow for null here.
        button.Callback = () => {
            showMenu = false;
        };
        
        buttons.Add(button);

        // Attached only after the list is filled, so OnSwipe never sees an empty list; with zero
        // entries, the modulo in OnSwipe would throw DivideByZeroException.
        EasyInput.Core.EasyInputHelper.On_SwipeDetected += OnSwipe;
    }

    void OnDestroy () {
        // Removing a handler that Start never attached does nothing, so this also works on the
        // master branch.
        EasyInput.Core.EasyInputHelper.On_SwipeDetected -= OnSwipe;
    }

    /// <summary>
    /// Index of the highlighted entry, kept in 0..Count-1 by OnSwipe.
    /// </summary>
    int menuPosition;
    void OnSwipe(InputTouch touch) {
        // Down moves to the next entry and Up to the previous one; other swipe types leave the
        // index alone.
        if (touch.swipeType == EasyInputConstants.SWIPE_TYPE.Down) {
            menuPosition++;
        } else if (touch.swipeType == EasyInputConstants.SWIPE_TYPE.Up) {
            menuPosition--;
        }

        // Adding Count first keeps the result non-negative, since C# % keeps the sign of the left
        // operand. With 19 entries, -1 becomes 18 (the exit entry) and 19 becomes 0.
        menuPosition = ((menuPosition + buttons.Count) % buttons.Count);
    }
	
	void Update () {
        if (!IsActive) {
            return; 
        }
    }
}
