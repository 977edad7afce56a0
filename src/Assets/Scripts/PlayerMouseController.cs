/*
 * Turns mouse, space key and gamepad input into a target world position for the player and a
 * pressed flag. Update caches the left mouse button each frame and computes the clamping area once
 * the game is running. IsPressed combines the mouse, space and a latched joystick flag, and on the
 * first pressed call of a press it can switch to offset mode. GetWorldPosition calls IsPressed,
 * then maps the cursor to world space or adds smoothed stick motion to the current position. It
 * then clamps the result and applies any stored offset.
 */
using UnityEngine;
using UnityEngine.UI;
using EasyInput;

public class PlayerMouseController : MonoBehaviour, IPlayerController{
		
	/// <summary>
	/// When true, a press that starts outside the player's action circle keeps the player's
	/// distance from the cursor instead of snapping the player to it.
	/// </summary>
	public bool allowOffsetTouch = false;
	bool useOffset;

	private bool allowedAreaDefined = false;

    /// <summary>
    /// Latched joystick state: JoystickButton0 toggles it, any Horizontal/Vertical axis input sets
    /// it, and Update clears it outside the Alive state.
    /// </summary>
    private bool joystickButtonPressed;
	/// <summary>
	/// Edge detector, so holding JoystickButton0 flips the latch once rather than every call.
	/// </summary>
	private bool buttonPressedLastFrame;
	const bool toggleMouseDown = false;

	const float movementSpeed = 15.0f;
	const float impulseSpeed = 40.0f;
	/// <summary>
	/// Lerp rate for steering speed; with deltaTime 0.02 the speed moves 10% of the way toward the
	/// stick per frame.
	/// </summary>
	const float speedDamping = 5.0f;
	const float impulseAcc = 5.0f;
    const float impulseDamping = 0.5f;
    Vector3 currentSpeed = Vector3.zero;
    Vector3 currentImpulse = Vector3.zero;
    /// <summary>
    /// In offset mode the stored offset grows by (multiplier - 1) times the cursor motion, so 1
    /// keeps the player moving 1:1 with the cursor.
    /// </summary>
    public float speedMultiplicator = 1.0f;
    /// <summary>
    /// Kept between calls, so when nothing is pressed the previous target is returned again.
    /// </summary>
    Vector3 worldPos = Vector3.zero;

	/// <summary>
	/// Player position minus cursor world position, taken once at the start of an offset press,
	/// with z dropped.
	/// </summary>
	Vector3 relativeTouchPos;

	
    void Update(){
		// Computed once, because it needs the player's collider and the in-game orthographic size.
		if(!allowedAreaDefined && MainScript.instance.InGame){
			DefineAllowedArea();
		}

        if(!Utility.State(GameState.Alive))
            joystickButtonPressed = false;

		mousePressed = InputWrapper.GetMouseButton(0);
    }

	public bool IsInvincible(){
		return false;
	}
	
	private void DefineAllowedArea(){
		allowedAreaDefined = true;
		// Shrinks the area by the collider radius; with size (8,5) and r 0.5 the center is clamped
		// to ±7.5 by ±4.5, so the whole circle stays inside.
		float r = Player.instance.GetComponent<CircleCollider2D>().GetGlobalRadius();
		allowedArea = MainScript.instance.CurrentOrthographicSize - Vector2.one * r;
	}
	
	bool pressedLastFrame = false;
	bool mousePressed;




    public bool IsPressed() {

        // With the menu shown nothing is pressed and no press state is updated.
        if(MainScript.instance.showMenu) return false;

        if(!MainScript.instance.InGame)
            mousePressed = false;
		
        // The joystick latch is only updated while the mouse button is up.
        if(!mousePressed){
            if(Input.GetKey(KeyCode.JoystickButton0) && !buttonPressedLastFrame){
                buttonPressedLastFrame = true;
                joystickButtonPressed = !joystickButtonPressed;
            }
            if(!Input.GetKey(KeyCode.JoystickButton0)){
                buttonPressedLastFrame = false;
            }


            if(Input.GetAxis("Horizontal")!=0 || Input.GetAxis("Vertical")!=0)
                joystickButtonPressed = true;
        }

		// Comes after the joystick bookkeeping, so the latch keeps tracking input while disabled.
		if(!isEnabled)
			return false;



        var pressed = mousePressed || Input.GetKey(KeyCode.Space) || joystickButtonPressed;

		// Only the first pressed call of a press samples the cursor and decides between direct and
		// offset control.
		if(pressed && !pressedLastFrame && allowOffsetTouch) {
			mousePosLastFrame = Input.mousePosition;
			
			var screenPos = MainScript.instance.mainCam.ScreenToWorldPoint(Input.mousePosition);
			
			useOffset = !Player.instance.InsideActionCircleRadius(screenPos);
			relativeTouchPos = (Vector2)(transform.position - screenPos);
		}
		
		// GetWorldPosition also calls this method, so only the first call after a press begins
		// sees the rising edge.
		pressedLastFrame = pressed; 

        return pressed;
    }



    public Vector3 GetWorldPosition() {
        var pressed = IsPressed();

        // A held mouse button takes precedence over stick input.
        if(mousePressed){
      
            worldPos = MainScript.instance.mainCam.ScreenToWorldPoint(Input.mousePosition).ConvertTo2D();
        }

        else if(pressed){

            var steeringImpulse = new Vector3(Input.GetAxis("Horizontal"), Input.GetAxis("Vertical"), 0);
			currentSpeed = Vector3.Lerp(currentSpeed, steeringImpulse, Time.deltaTime * speedDamping);

            var impulseImpulse = new Vector3(Input.GetAxis("Horizontal2"), Input.GetAxis("Vertical2"), 0);
			// While either stick is pushed past 0.2 the impulse follows quickly at rate 5; once
			// both are released it decays slowly at rate 0.5.
			var tmpImpulseDamping = impulseImpulse.magnitude > 0.2f || steeringImpulse.magnitude > 0.2f ? impulseAcc : impulseDamping;
            currentImpulse = Vector3.Lerp(currentImpulse, impulseImpulse, Time.deltaTime * tmpImpulseDamping);


			// Relative to the current transform, so stick input moves the player instead of
			// setting an absolute position.
			worldPos = this.transform.position + (currentSpeed * movementSpeed + currentImpulse * impulseSpeed) * MainScript.instance.CurrentDeltaTime;
        }

		// The clamp is skipped when the camera follows the player, because the reachable area then
		// moves with it.
		if(!MainScript.instance.cameraLockedToPlayer)
			worldPos = new Vector3(Mathf.Clamp(worldPos.x, - allowedArea.x, allowedArea.x), Mathf.Clamp(worldPos.y, - allowedArea.y, allowedArea.y), 0);


		// The offset is added after clamping, so the returned point can lie outside the allowed
		// area.
		if(useOffset)
			worldPos += relativeTouchPos;
		
		
		if(useOffset && pressed){
			var deltaMovement = MainScript.instance.mainCam.ScreenToWorldPoint(Input.mousePosition) - MainScript.instance.mainCam.ScreenToWorldPoint(mousePosLastFrame);
			mousePosLastFrame = Input.mousePosition;
			
			if(useOffset){
				// Example: multiplier 1.5 and cursor motion 2 grow the offset by 1, so the player
				// moves 3.
				relativeTouchPos += deltaMovement * (speedMultiplicator - 1) ;
			}
		}
		
        return worldPos;
	}


	Vector2 allowedArea;
	GameObject cube;
	
	Vector2 mousePosLastFrame;
	
	
	Vector3 positionLastFrame;

    bool isEnabled = true;
    /// <summary>
    /// Only makes IsPressed report false; GetWorldPosition still reads mousePressed directly.
    /// </summary>
    public void SetEnabled(bool value){
        isEnabled = value;
    }

    public bool IsControllableInWinningState {
        get { return false; }
    }
}
