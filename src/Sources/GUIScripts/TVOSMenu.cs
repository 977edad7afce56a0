/*
 * Runs a horizontal icon menu driven by remote and controller input, with exactly one icon
 * highlighted at a time. Each LateUpdate first handles the menu button. Depending on game state,
 * that press toggles the player's press, zooms out to level selection, or changes
 * GUIContainer.mainGUIContainer.menuCalled. While the main GUI container is visible, swipe events
 * are subscribed, and d-pad presses or swipes move the highlight while a click activates the
 * highlighted icon. While it is hidden, swipes are unsubscribed and the clickable icons are
 * re-laid out twice a second. Update records the last touch time so that d-pad input is ignored
 * for 0.3 s after any touch.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using EasyInput.Core;

public class TVOSMenu : MonoBehaviour
{
    /// <summary>
    /// Seconds between Relayout calls while the GUI container is hidden.
    /// </summary>
    private const float relayoutInterval = 0.5f;

    public static TVOSMenu instance;

    float lastRelayout;
    /// <summary>
    /// Starting at -10 makes NoRecentTouch true from the first frame, because Time.time - (-10) is
    /// above 0.3.
    /// </summary>
    float lastTouch = -10;

    /// <summary>
    /// Index into both icons and menuIcons. With 4 icons, Start's IncreaseMenuPosition moves it
    /// from 1 to 2, or further if that icon's Condition fails.
    /// </summary>
    public int menuPosition = 1;

    /// <summary>
    /// Horizontal distance in local units between neighbouring icons in Relayout.
    /// </summary>
    const float iconOffset = 6f;

    /// <summary>
    /// Seconds after the last touch during which d-pad input is ignored.
    /// </summary>
    const float noTouchDuration = 0.3f;

    public List<IconHandler> icons = new List<IconHandler>();
    /// <summary>
    /// Filled in Start in the same order as icons, so one index addresses both lists.
    /// </summary>
    List<MenuIcon> menuIcons = new List<MenuIcon>();

    public IconHandler homeIcon;

    bool swipeRegistered;
    /// <summary>
    /// Set by OnSwipe and cleared in LateUpdate when the move is applied.
    /// </summary>
    bool swipeRight, swipeLeft;

    public Sprite rectSelected;
    public Sprite rect;

    /// <summary>
    /// When false, the menu button toggles the player press or the menu flag instead of zooming
    /// out.
    /// </summary>
    public static bool menuClickZoomsOut = true;

    void Start()
    {
        instance = this;

        // icons must already be assigned here, because menuIcons is built only once.
        foreach (IconHandler icon in icons)
        {
            menuIcons.Add(icon.GetComponent<MenuIcon>());
        }

        // Unhighlights index 1 and highlights the next icon whose Condition holds.
        IncreaseMenuPosition();

        GUIContainer.mainGUIContainer.OnVisibilityChanged += OnContainerVisibilityChanged;

        if (MainScript.instance.InFirstLevelForTheFirstTime)
        {
            AllowExitToHome();
        }
    }

    void OnDestroy()
    {
        EasyInputHelper.On_SwipeDetected -= OnSwipe;
    }

    void OnContainerVisibilityChanged(bool value)
    {
        if (value)
        {
            // When the container becomes visible, the highlight jumps to the icon named "Play". If
            // several icons share that name, the last one wins.
            for (int i = 0; i < icons.Count; i++)
            {
                if (icons[i].name == "Play")
                {
                    UpdateIcon(menuPosition, false);
                    menuPosition = i;
                    UpdateIcon(menuPosition, true);
                }
            }
        }

        // Runs on both show and hide.
        Relayout();
    }

    void Relayout()
    {
        // Local list shadowing the field, so only clickable icons are spaced and hidden ones leave
        // no gap.
        List<IconHandler> icons = this.icons.Where(icon => icon.IconClickable()).ToList();
        for (int i = 0; i < icons.Count; i++)
        {
            // Centres the row on zero using x = (i - n/2 + 0.5) * 6. For n = 3 that gives -6, 0
            // and 6; for n = 2 it gives -3 and 3.
            icons[i].GetComponent<MenuIcon>().originalLocalPos = new Vector3(i - icons.Count / 2f + 0.5f, 0, 0) * iconOffset;
            icons[i].GetComponent<MenuIcon>().UpdateTargetPos();
        }
    }

    public static void AllowExitToHome()
    {
    }

    public void PreventExitToHome()
    {
    }

    /// <summary>
    /// Only records the direction; LateUpdate applies it when navigation is allowed.
    /// </summary>
    void OnSwipe(InputTouch touch)
    {
        if (touch.swipeType == EasyInputConstants.SWIPE_TYPE.Right)
        {
            swipeRight = true;
        }
        else if (touch.swipeType == EasyInputConstants.SWIPE_TYPE.Left)
        {
            swipeLeft = true;
        }
    }

    /// <summary>
    /// Checks once per frame and calls AllowExitToHome only after TVOSController.MenuClick stops
    /// being reported.
    /// </summary>
    public IEnumerator DoAllowExitToHome()
    {
        while (TVOSController.MenuClick)
        {
            yield return null;
        }

        AllowExitToHome();
    }

    void LateUpdate()
    {
        // While alive, the play button toggles the player press regardless of menu state.
        if (Utility.State(GameState.Alive) && TVOSController.PlayClickDown)
        {
            PlayerTVOSController.instance.TogglePress();
        }

        if (TVOSController.MenuClickDown)
        {
            // The home action is also allowed when the level selection is fully zoomed out and the
            // menu has not been called.
            bool homeIconClickable = homeIcon.IconClickable() || (LevelSelectionCreator.Instance.FullyZoomedOut && !GUIContainer.mainGUIContainer.menuCalled);

            if (Utility.State(GameState.Alive))
            {
                if (Player.instance.born)
                {
                    if (menuClickZoomsOut)
                    {
                        // A press in progress is released first. In the first level on the first
                        // visit, exit-to-home is also allowed once the button is let go.
                        if (PlayerTVOSController.instance.IsPressed())
                        {
                            PlayerTVOSController.instance.TogglePress();

                            if (MainScript.instance.InFirstLevelForTheFirstTime)
                            {
                                StartCoroutine(DoAllowExitToHome());
                            }
                        }
                        else if (homeIconClickable && !MainScript.instance.InFirstLevelForTheFirstTime)
                        {
                            // Otherwise each menu press steps out: first to level selection, then
                            // to the full zoom-out menu.
                            if (!LevelSelectionCreator.Instance.FullyZoomedOut)
                            {
                                LevelSelectionCreator.Instance.ZoomOutToLevelSelectionCallback();
                            }
                            else
                            {
                                OpenFullZoomOutMenu();
                            }
                        }
                    }
                    else
                    {
                        PlayerTVOSController.instance.TogglePress();
                        GUIContainer.mainGUIContainer.menuCalled = false;
                    }
                }
                else if (menuClickZoomsOut)
                {
                    // Player not yet born: the first press only sets menuCalled, and a later press
                    // zooms out if allowed.
                    if (!GUIContainer.mainGUIContainer.menuCalled)
                    {
                        GUIContainer.mainGUIContainer.menuCalled = true;
                    }
                    else if (homeIconClickable && !LevelSelectionCreator.Instance.FullyZoomedOut && !MainScript.instance.InFirstLevelForTheFirstTime)
                    {
                        LevelSelectionCreator.Instance.ZoomOutToLevelSelectionCallback();
                    }
                }
                else
                {
                    GUIContainer.mainGUIContainer.menuCalled = !GUIContainer.mainGUIContainer.menuCalled;
                }
            }
            else if (homeIconClickable && !MainScript.instance.InFirstLevelForTheFirstTime)
            {
                if (!LevelSelectionCreator.Instance.FullyZoomedOut)
                {
                    LevelSelectionCreator.Instance.ZoomOutToLevelSelectionCallback();
                    GUIContainer.mainGUIContainer.menuCalled = false;
                }
                else
                {
                    StartCoroutine(DoAllowExitToHome());
                    GUIContainer.mainGUIContainer.menuCalled = true;
                }
            }
        }

        // Outside a game and not fully zoomed out, menuCalled is cleared every frame.
        if (!MainScript.instance.InGame && !LevelSelectionCreator.Instance.FullyZoomedOut)
        {
            GUIContainer.mainGUIContainer.menuCalled = false;
        }

        if (GUIContainer.mainGUIContainer.IsVisible)
        {
            // Subscribed only while visible, so swipes elsewhere do not queue moves.
            if (!swipeRegistered)
            {
                EasyInputHelper.On_SwipeDetected += OnSwipe;
                swipeRegistered = true;
            }

            if (PlayerTVOSController.instance && !PlayerTVOSController.instance.IsPressed())
            {
                // D-pad input needs no touch within the last 0.3 s; a recorded swipe moves the
                // highlight regardless.
                if ((NoRecentTouch && MFIController.DpadRight()) || swipeRight)
                {
                    Debug.Log("Dpad right");
                    swipeRight = false;
                    AudioManager.instance.PlaySound(SoundEvents.uiHighlightChange);
                    IncreaseMenuPosition();
                }

                if ((NoRecentTouch && MFIController.DpadLeft()) || swipeLeft)
                {
                    Debug.Log("Dpad left");
                    swipeLeft = false;
                    AudioManager.instance.PlaySound(SoundEvents.uiHighlightChange);
                    DecreaseMenuPosition();
                }
            }

            // A click activates the highlighted icon whether or not the player is pressed.
            if (TVOSController.ClickDown)
            {
                menuIcons[menuPosition].ButtonClicked();
            }
        }
        else
        {
            if (swipeRegistered)
            {
                EasyInputHelper.On_SwipeDetected -= OnSwipe;
                swipeRegistered = false;
            }

            // Re-lays out at most every 0.5 s while hidden, so icons that change clickability get
            // re-spaced.
            if (Time.time - lastRelayout > relayoutInterval)
            {
                lastRelayout = Time.time;
                Relayout();
            }
        }
    }

    void IncreaseMenuPosition()
    {
        UpdateIcon(menuPosition, false);
        // Wraps around: with 4 icons, 3 becomes 0. The loop skips icons whose Condition fails and
        // stops after icons.Count tries, so with none valid it ends on some invalid index.
        menuPosition = (menuPosition + 1) % icons.Count;

        int attempts = 0;
        while (!menuIcons[menuPosition].Condition())
        {
            menuPosition = (menuPosition + 1) % icons.Count;
            attempts++;
            if (attempts == icons.Count)
            {
                break;
            }
        }

        UpdateIcon(menuPosition, true);
    }

    void OpenFullZoomOutMenu()
    {
        AllowExitToHome();
    }

    void DecreaseMenuPosition()
    {
        UpdateIcon(menuPosition, false);
        // Adding icons.Count keeps the result non-negative: with 4 icons, (0 - 1 + 4) % 4 = 3.
        menuPosition = (menuPosition - 1 + icons.Count) % icons.Count;

        int attempts = 0;
        while (!menuIcons[menuPosition].Condition())
        {
            menuPosition = (menuPosition - 1 + icons.Count) % icons.Count;
            attempts++;
            if (attempts == icons.Count)
            {
                break;
            }
        }

        UpdateIcon(menuPosition, true);
    }

    void Update()
    {
        // Any touch this frame restarts the 0.3 s window in which d-pad input is ignored.
        if (Input.touchCount > 0)
        {
            lastTouch = Time.time;
        }
    }

    bool NoRecentTouch
    {
        get
        {
            return Time.time - lastTouch > noTouchDuration;
        }
    }

    /// <summary>
    /// The parameter shadows the field, so the index passed in is used rather than the current
    /// position.
    /// </summary>
    void UpdateIcon(int menuPosition, bool value)
    {
        menuIcons[menuPosition].Highlight(value);
    }
}
