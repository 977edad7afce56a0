using UnityEngine;
using EasyInput;
using EasyInput.Core;

public class PlayerTVOSController : MonoBehaviour, IPlayerController {
    
    bool isPressed;

    public enum Momentum {
        Off,
        Low,
        High,
        Accelerate
    }

    public static float releasePauseDelay = 0.5f;


    public static float tvosSpeed = 1200f;
    const float relativeMovementSpeed = 0.04f;
    const float maximumSpeed = 60f;
    const float movementSpeed = 20;
    const float impulseSpeed = 35;


    static float speedDamping = 13.0f;
    static float impulseAcc = 10.0f;
    static float impulseDamping = 2.0f;

    public enum MovementTypes{
        Touch,
        TouchNormalized,
        JoystickAbsolute,
        JoystickRelative,
        TouchWithMaximum,
        TouchWithCurve,
        TouchWithCurveUpwards
    }


#if UNITY_TVOS && !UNITY_EDITOR
	public static MovementTypes movementType = MovementTypes.TouchWithMaximum;

#else
	public static MovementTypes movementType = MovementTypes.TouchWithCurveUpwards;

#endif

    const float shiftButtonSpeedMultiplier = 2;

    Vector3 actionVector3;
    float horizontal;
    float vertical;

    Vector2 lastFrameTouch = EasyInputConstants.NOT_TOUCHING;

    Vector3 targetOffset;

    float textChanged = -10;
    string guiText = string.Empty;
    float textShowDuration = 2;

    bool controllerTouch;

    float lastTouchEnd;

    Vector2 touchDownPosition;
    bool firstMovement;

    Vector3 currentSpeed = Vector3.zero;
    Vector3 currentImpulse = Vector3.zero;

    float lastChange;


    bool IPlayerController.IsInvincible(){
        return false;
    }

    Vector3 IPlayerController.GetWorldPosition() {

        if(UsesGamePad()){


            Vector3 steeringImpulse = MFIController.ControllerAxis1;

            if (MFIController.R2() || MFIController.L2()) {
                steeringImpulse *= 2; 
            }



			if(MomentumMode != Momentum.Off) {
				currentSpeed = Vector3.Lerp(currentSpeed, steeringImpulse, Time.deltaTime * speedDamping);

                if(MomentumMode == Momentum.Accelerate && steeringImpulse == Vector3.zero)
                    currentSpeed = steeringImpulse;
            } else {
                currentSpeed = steeringImpulse;
            }


            Vector3 impulseImpulse = MFIController.ControllerAxis2;
			var tmpImpulseDamping = impulseImpulse.magnitude > 0.2f || steeringImpulse.magnitude > 0.2f ? impulseAcc : impulseDamping;
            
            if(MomentumMode != Momentum.Off)
                currentImpulse = Vector3.Lerp(currentImpulse, impulseImpulse, Time.deltaTime * tmpImpulseDamping);
            else
                currentImpulse = impulseImpulse;

            targetOffset = (currentSpeed * movementSpeed + currentImpulse * impulseSpeed) * MainScript.instance.CurrentDeltaTime;
        } else {

            if(TVOSDebugMenu.showMenu) {
                return transform.position;
            }

            if(movementType == MovementTypes.TouchNormalized && targetOffset.magnitude > 0.1f) {
                targetOffset = targetOffset.normalized * .6f;
            } else if (movementType == MovementTypes.JoystickAbsolute) {
				targetOffset = new Vector3(Input.GetAxis("Horizontal"), Input.GetAxis("Vertical"));
				
			} else if (movementType == MovementTypes.JoystickRelative) {
				if(Input.touchCount > 0)
                	targetOffset = new Vector3(Input.GetAxis("Horizontal") - touchDownPosition.x, Input.GetAxis("Vertical") - touchDownPosition.y);
				else
					targetOffset = Vector3.zero;
			} else if (movementType == MovementTypes.TouchWithMaximum) {
				if(targetOffset.magnitude/Time.deltaTime > maximumSpeed)
					targetOffset = targetOffset.normalized * maximumSpeed * Time.deltaTime;
                
            } else if (movementType == MovementTypes.TouchWithCurve) {
                targetOffset = targetOffset * Globals.instance.TVOSTouchCurve.Evaluate(Mathf.Min(1, targetOffset.magnitude * 0.25f));
            } else if (movementType == MovementTypes.TouchWithCurveUpwards) {
                targetOffset = targetOffset * Globals.instance.TVOSTouchCurveUpwards.Evaluate(Mathf.Min(1, targetOffset.magnitude * 0.25f));
            }
        }

        var worldPos = transform.position + targetOffset;


        if(!controllerTouch && targetOffset != Vector3.zero) {
            Debug.Log("Moving despite no controller input");
        }


        if(useDebugSphere){
            if(!debugSphere){
                debugSphere = (GameObject)GameObject.Instantiate(Globals.instance.tvosMapSphere);
                debugSphere.transform.localScale = Vector3.one * .2f;
                
            }

            debugSphere.transform.position = worldPos ;
        }

        return worldPos;
    }

    GameObject debugSphere;
    public static bool useDebugSphere;


    void IPlayerController.SetEnabled(bool value){
    }

    bool IPlayerController.IsControllableInWinningState {
        get { return false; }
    }

    // ------------------------------------------------------------------------------------
    public bool IsPressed() {

        if(!Utility.State(GameState.Alive) || !MainScript.instance.InGame)
            isPressed = false;

        if(!GUIContainer.mainGUIContainer.IsVisible){
            if(controllerTouch || MFIController.ControllerAxisPushed || Input.GetKey(KeyCode.JoystickButton14))
                Press(true);
        }

        return isPressed;
    }

    void Update(){
        if(lastTouchEnd != 0 && Time.time > lastTouchEnd + releasePauseDelay){
            Press(false);
        }

        if(!Utility.State(GameState.Alive)){
            currentSpeed = Vector3.zero;
            currentImpulse = Vector3.zero;
        }
    }

    void InGameStateChanged(bool value){
        isPressed = false;
    }


    void Start(){
        MainScript.instance.OnInGameStateChanged += InGameStateChanged;

        instance = this;
        EasyInput.Core.EasyInputHelper.On_Touch += OnTouch;
        EasyInput.Core.EasyInputHelper.On_TouchEnd += OnTouchEnd;
    }

    void OnDestroy(){
        MainScript.instance.OnInGameStateChanged -= InGameStateChanged;
        EasyInput.Core.EasyInputHelper.On_Touch -= OnTouch;
        EasyInput.Core.EasyInputHelper.On_TouchEnd -= OnTouchEnd;
    }




    public static PlayerTVOSController instance;

    public static bool touchReleasePausesGame;   

    void OnTouchEnd(EasyInput.Core.InputTouch touch) {
        lastFrameTouch = EasyInputConstants.NOT_TOUCHING;
        targetOffset = Vector3.zero;
        controllerTouch = false;
        if(touchReleasePausesGame)            
            lastTouchEnd = Time.time;
    }




    public void Press(bool value){
        isPressed = value;
        lastTouchEnd = 0;
        if(isPressed)
            TVOSMenu.instance.PreventExitToHome();
    }

    public void TogglePress() {
        Press(!isPressed);
    }

    
    void OnTouch(EasyInput.Core.InputTouch touch) {

        lastTouchEnd = 0;
        controllerTouch = true;


        if(lastFrameTouch == EasyInputConstants.NOT_TOUCHING){
            lastFrameTouch = touch.currentTouchPosition;
            targetOffset = Vector3.zero;
            Player.instance.rigidbody2D.velocity = Vector3.zero;

			touchDownPosition = new Vector2(Input.GetAxis("Horizontal"), Input.GetAxis("Vertical"));
			firstMovement = false;
        } else {
			
            horizontal = (touch.currentTouchPosition.x - lastFrameTouch.x) * Time.deltaTime * tvosSpeed;
            vertical = (touch.currentTouchPosition.y - lastFrameTouch.y) * Time.deltaTime * tvosSpeed;
			
            actionVector3 = EasyInput.Core.EasyInputUtilities.getControllerVector3(horizontal, vertical, EasyInputConstants.AXIS.XAxis, EasyInputConstants.AXIS.YAxis);

            targetOffset = actionVector3;


			if(!firstMovement && horizontal != 0) {
				firstMovement = true;
				targetOffset = Vector3.zero;
			}
			
            lastFrameTouch = touch.currentTouchPosition;
        }
    }

    void OnSiriRemoteClick(EasyInput.Core.ButtonClick button) {
        switch (button.button) {
            case Button.PAD_CLICK:
                if (button.clickType == EasyInputConstants.CLICK_TYPE.DoublePress && Time.time > lastChange + 0.2f) {
                    lastChange = Time.time;
                    movementType = (MovementTypes)(((int)movementType + 1) % System.Enum.GetNames (typeof(MovementTypes)).Length);
                    textChanged = Time.time;
                    guiText = movementType.ToString();
				} 
                break;
        }
    }


    public static bool usedGamepadOnce {get; private set;}

    bool UsesGamePad() {

        if(MFIController.ControllerAxisPushed && Input.touchCount == 0){

            if(FoundJoystick()) {
                usesGamepad = true;
                usedGamepadOnce = true;
            }

        } else if(Input.touchCount != 0){
            usesGamepad = false;
        }


        return usesGamepad;
    }

    bool FoundJoystick(){
        foreach(var j in Input.GetJoystickNames()) {
            if(!j.Contains("Remote"))
                return true;
        }

        return false;
    }

    static Momentum _momentumMode;
	public static Momentum MomentumMode {
		get { return _momentumMode;}
		set {
			if(value != _momentumMode){
			    _momentumMode = value;
			    if(value == Momentum.Low) {
			        speedDamping = 26.0f;
			        impulseAcc = 20.0f;
			        impulseDamping = 4.0f;
			    }
			    else if(value == Momentum.High) {
			        speedDamping = 13.0f;
			        impulseAcc = 10.0f;
			        impulseDamping = 2.0f;
			
			    }
			    else if(value == Momentum.Accelerate) {
			        speedDamping = 26.0f;
			        impulseAcc = 20.0f;
			        impulseDamping = 20.0f;
			    }
			}
		}
	}


	bool usesGamepad;



}
