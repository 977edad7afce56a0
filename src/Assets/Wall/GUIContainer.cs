/*
 * Slides a menu in and out based on game state, tracking how open it is as guiVisible from 0 to 1.
 * Update decides whether the menu should be open, moves guiVisible toward that state over
 * guiPopupSpeed seconds, raises OnVisibilityChanged when it leaves or reaches 0, and places the
 * menu along offset through popupCurve. Containers with repositionIfOverlappingWithPlayer flip to
 * the top (y mirrored) when the player sits under them and pass that placement on to subMenu. The
 * container marked as main is exposed statically.
 */
using UnityEngine;
using Rewired;

public class GUIContainer : MonoBehaviour {
	public float guiPopupSpeed = 0.6f;
	public Vector3 offset = Vector3.zero;
	public SpriteRenderer blackMask;
	public static GUIContainer mainGUIContainer;
	public bool isMainGUIContainer;
	public float blackMaskTransparency = 0.8f;

	private const float safetyOffset = 0.8f;
	private Vector3 initialPos;
	private float guiVisible;
	public AnimationCurve popupCurve;

	private Vector2 cMin;
	private Vector2 cMax;

	[HideInInspector]
	public bool menuCalled;
	public bool isSubMenu;

    public bool allowExternalActivation;
    private bool activatedExternally;

	public bool repositionIfOverlappingWithPlayer;

	public GUIContainer subMenu;


	public event BoolCallback OnVisibilityChanged;

	void Awake(){
		if(isMainGUIContainer){
			if(mainGUIContainer){
				Debug.LogError("There cannot be more than one main gui container!");
			}
			mainGUIContainer = this;
		}
		initialPos = transform.localPosition;
	}
		
	/// <summary>
	/// The test box spans initialPos plus and minus the full collider size. With
	/// includeFlippedPosition and a top placement, y is mirrored first so that points match the
	/// flipped menu.
	/// </summary>
	public bool InMenu(Vector2 position, bool includeFlippedPosition = false){
		if(includeFlippedPosition && placedAtTop){
			position = new Vector2(position.x, -position.y);
		}
		// Lazily instantiated
		if(cMin == Vector2.zero){
			BoxCollider2D boxCollider = GetComponent<BoxCollider2D>();
			if(boxCollider){
				cMin = initialPos - (Vector3)boxCollider.size;
				cMax = initialPos + (Vector3)boxCollider.size;
			}
		}
		if(Utility.ContainsPosition(cMin, cMax, position)){
			return true;
		}
		return false;
	}

	private bool PlayerInMenu(){
        // Tests a point below the player by its collider scale plus safetyOffset, and only while
        // in game.
        return MainScript.instance.InGame && (InMenu(Player.instance.transform.position - new Vector3(0, Player.instance.ColliderWorldScale + safetyOffset, 0)));
	}

	public float GUIVisibility{
		get{ return guiVisible; }
	}

	public bool IsVisible{
		get{ return guiVisible > 0; }
	}

    public bool ToggleMenu()
	{
        if(allowExternalActivation){
            activatedExternally = !activatedExternally;
        }
        else{
            Debug.LogError("Toggling the menu externally is not allowed on this container. Set the respective boolean flag in the inspector");
        }
		// Returns the new state, or the unchanged one when external activation is not allowed.
		return activatedExternally;
	}

	public bool placedAtTop{
		get;
		set;
	}

	void Reposition(){
		if(PlayerInMenu()){
			placedAtTop = true;
		}
		else{
			placedAtTop = false;
		}
		if(subMenu)
			subMenu.placedAtTop = placedAtTop;
	}

	void Update(){

		// Determine if the menu is supposed to be open
		bool guiOpen = !MainScript.instance.InFirstLevelForTheFirstTime;
		if(!isSubMenu)
			guiOpen = guiOpen && !Player.instance.PlayerControlled; // For global menus: Player is not controlled
		if(!isSubMenu){
			bool inMenu = PlayerInMenu();
			// Top-level menus open only when their placement matches the player: the player is
			// under the menu and it is at the top, or neither is true.
			guiOpen = guiOpen && (inMenu && placedAtTop || !inMenu && !placedAtTop); // Player is at top of the screen but menu not repositioned; player not in top of screen but menu is repositioned
		}

        if(allowExternalActivation){
            guiOpen = guiOpen && activatedExternally; // The Menu can be activated externally
        }

		// The placement changes only while the menu is fully hidden, so a visible menu never
		// jumps.
		if(repositionIfOverlappingWithPlayer && !IsVisible){
			Reposition();
		}

		// "Animate" the opening / closing of the menu
		if(guiOpen ){
			// The event fires true when guiVisible leaves 0 and false when it drops to 0 or below,
			// before the clamp.
			if(guiVisible == 0){
				Utility.Trigger(OnVisibilityChanged, true);
			}
			// With guiPopupSpeed 0.6 at 60 fps this adds about 0.028 per frame, so a full open
			// takes 0.6 s.
			guiVisible += Time.deltaTime / guiPopupSpeed;
		}
		else if(guiVisible > 0){
			guiVisible -= Time.deltaTime / guiPopupSpeed;
			if(guiVisible <= 0){
				Utility.Trigger(OnVisibilityChanged, false);
			}
		}
		guiVisible = Mathf.Clamp(guiVisible, 0, 1);

		// The menu sits at initialPos + offset when popupCurve gives 0 and at initialPos when it
		// gives 1.
		transform.localPosition = initialPos + offset * Mathf.Lerp(1, 0, popupCurve.Evaluate(guiVisible));
		if(placedAtTop)
			transform.localPosition = new Vector3(transform.localPosition.x, -transform.localPosition.y, transform.localPosition.z);

		// In game the mask stays at full blackMaskTransparency whatever the visibility.
		blackMask.SetTransparency(((MainScript.instance.InGame) ? 1 : guiVisible) * blackMaskTransparency);
	}
}
