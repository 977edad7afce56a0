/*
 * Tracks one finger as the steering touch and turns it into a clamped world target, with optional
 * offset modes so the finger need not cover the player. HandleTouch runs at most once per frame
 * and may be reached first from Update, IsPressed or GetWorldPosition. It assigns fingerId when a
 * touch begins, ignoring taps on the pause collider, updates screenPos while that finger moves and
 * releases it on end or cancel. In offset mode screenPos is the finger's world point plus
 * touchOffsetToPlayer, which can grow faster than the finger moves.
 */
using UnityEngine;
using EasyInput;

public class PlayerTouchController : MonoBehaviour, IPlayerController{
	

    Vector2 allowedArea;


    
    Vector3 screenPos;

    /// <summary>
    /// Copied into speedMultiplicator by SetOffsetEnabled, so the offset then grows by 0.618 of the
    /// finger's motion.
    /// </summary>
    const float offsetSpeedMultiplicator = 1.618f;
	
	bool debug;
	GameObject debugSphere;


	public bool allowOffsetTouch = false;
	bool useOffset = false;

	/// <summary>
	/// Added to the finger's world point while useOffset is set.
	/// </summary>
	Vector3 touchOffsetToPlayer;
	
	/// <summary>
	/// Used only when offset touch is off: it shifts the target 3.5 units above the finger.
	/// </summary>
	public bool slightOffset = false;
	
	Vector2 touchPosLastFrame;


	bool allowedAreaDefined = false;
	
	/// <summary>
	/// -1 means no finger is being tracked.
	/// </summary>
	int fingerId = -1;
    /// <summary>
    /// Time.time of the last HandleTouch run; later calls in the same frame return early.
    /// </summary>
    float processedThisFrame = -1;

    public float speedMultiplicator = 1.0f;

    bool isEnabled = true;

    public void SetOffsetEnabled(bool value){
        // Sets the multiplier whether offset touch is being turned on or off.
        speedMultiplicator = offsetSpeedMultiplicator;
        allowOffsetTouch = value;
    }
	


    private void DefineAllowedArea(){
		allowedAreaDefined = true;
		float r = Player.instance.GetComponent<CircleCollider2D>().GetGlobalRadius();
		allowedArea = MainScript.instance.CurrentOrthographicSize - Vector2.one * r;
	}
	

    public bool FingerOnScreen {
        get {
            return fingerId != -1;
        }
    }

    public bool CurrentlyUsingOffset {
        get {
            return useOffset;
        }
    }


    /// <summary>
    /// Leaves fingerId as it is; only offset mode ends.
    /// </summary>
    public void PauseIconClicked(){
        useOffset = false;
    }


    /// <summary>
    /// Checks every touch that began this frame, not just the one being handled, against colliders
    /// named "pause".
    /// </summary>
    bool ClickOnPause(){
        foreach(var touch in Input.touches) {
            if(touch.phase == TouchPhase.Began){
                var screenPos = MainScript.instance.mainCam.ScreenToWorldPoint(touch.position);
                var hits = Physics2D.OverlapPointAll(screenPos);

                if(hits != null && hits.Length != 0){
                    foreach(var hit in hits) {
                        if(hit.name == "pause") return true;
                    }
                }
            }
        }

        return false;
    }

	private void HandleTouchPhaseBegan(Touch touch) {

        // A pause tap drops any tracked finger and leaves screenPos unchanged.
        if(ClickOnPause()){
            fingerId = -1;
            return;
        }

		fingerId = touch.fingerId;
		touchPosLastFrame = touch.position;
		
		
		screenPos = MainScript.instance.mainCam.ScreenToWorldPoint(touch.position);
		screenPos = Extensions2D.ConvertTo2D(screenPos);
		
		if(allowOffsetTouch){
			
			
			// Offset mode starts when the touch is outside the action circle, or continues when
			// already in offset mode and the touch is not on the player.
			if(!Player.instance.InsideActionCircleRadius(screenPos) || (useOffset && !Player.instance.TouchOnPlayer(screenPos))) { //player well out of reach from screenpos

						
				// A new offset cannot start on a GUI element, but an existing offset carries over
				// to the new finger.
				if (useOffset || !GUIContainer.mainGUIContainer.InMenu(screenPos, true)) { // cannot offset on buttons or in other guis
					useOffset = true;
					// Because the offset is player minus touch, the target starts exactly at the
					// player and it does not jump.
					touchOffsetToPlayer = (Vector2)(transform.position - screenPos);
					screenPos += touchOffsetToPlayer;
					
				}
			} else { // player pressed right beside the player, meaning he does not need offset corrections.
				touchOffsetToPlayer = Vector3.zero;
				useOffset = false;
			}

		} else if(slightOffset) {
			
			useOffset = true;
			touchOffsetToPlayer = new Vector2(0, 3.5f);
			screenPos += touchOffsetToPlayer;
			
		} else {
			useOffset = false;
			touchOffsetToPlayer = Vector3.zero;
		}
	}
	
	private void HandleTouch() {


        if(processedThisFrame == Time.time) return;
        processedThisFrame = Time.time;
		foreach(Touch touch in Input.touches){


				
			if(fingerId == -1){
                // A finger is only adopted while Alive; Stationary lets a finger already resting
                // on the screen take over.
                if(Utility.State(GameState.Alive) && (touch.phase == TouchPhase.Began || touch.phase == TouchPhase.Stationary)){
					HandleTouchPhaseBegan(touch);
				}
			} else if(touch.fingerId == fingerId) { //same finger, new position

				var ts = touch.phase;	
				
				if(ts == TouchPhase.Ended || ts == TouchPhase.Canceled) {
					
					FingerReleased();
					
				} else if (ts == TouchPhase.Moved) { //continue movement
					
					if(!debugSphere && debug)
						debugSphere = GameObject.CreatePrimitive(PrimitiveType.Sphere);
					
					
					if(allowOffsetTouch && useOffset) {
						
						Vector3 deltaMovement = MainScript.instance.mainCam.ScreenToWorldPoint(touch.position) - MainScript.instance.mainCam.ScreenToWorldPoint(touchPosLastFrame);
						// touchPosLastFrame only advances here, so the delta is measured from the
						// last offset update.
						touchPosLastFrame = touch.position;
						
						// Multiplier 8 switches to quadratic growth: each component is squared
						// with its sign kept and scaled by 1.5, so a 2-unit move adds 6 but a 0.5
						// move adds 0.375.
						if(speedMultiplicator == 8){
							touchOffsetToPlayer += new Vector3(deltaMovement.x * Mathf.Abs(deltaMovement.x), Mathf.Abs(deltaMovement.y) * deltaMovement.y, deltaMovement.z * Mathf.Abs(deltaMovement.z)) * 1.5f;

						} else {
							// Linear growth; with 1.618, a 1-unit move adds 0.618.
							touchOffsetToPlayer +=  deltaMovement * (speedMultiplicator - 1);
						}
					}
					
					screenPos = MainScript.instance.mainCam.ScreenToWorldPoint(touch.position);
					screenPos = Extensions2D.ConvertTo2D(screenPos);
					
					if(useOffset)
						screenPos += touchOffsetToPlayer;
					
					if(debugSphere && debug) {
						debugSphere.transform.position = screenPos;
						debugSphere.transform.localScale = Vector3.one * 0.3f;
					}
				}
                
			} else if (MainScript.instance.GameSpeed == 0 || (useOffset)) {
                if(touch.phase == TouchPhase.Began) { //on other finger
                    HandleTouchPhaseBegan(touch);
				}
			}
		}
	}

    void Update(){
		
		// Pausing with no finger down clears offset mode, so the next touch starts fresh.
		if(MainScript.instance.GameSpeed == 0 && fingerId == -1) { // without fingers being pressed in pause state
			useOffset = false;
		}
		
        // Leaving the Alive state in offset mode drops the finger.
        if(!Utility.State(GameState.Alive) && useOffset)
			fingerId = -1;

		
		if(!allowedAreaDefined)
			DefineAllowedArea();
		
		HandleTouch();
	}



	
	/// <summary>
	/// In offset mode control passes to another finger that is still down, which then goes through
	/// the usual begin logic.
	/// </summary>
	private void FingerReleased() {

		fingerId = -1;
		
		if(useOffset) {
			foreach(var touch in Input.touches) {
				if(touch.phase == TouchPhase.Stationary || touch.phase == TouchPhase.Moved) {
					HandleTouchPhaseBegan(touch);
					break;
				}
			}
		}
		
		
	}
	
	/// <summary>
	/// Backgrounding the app releases the finger so control does not stay stuck.
	/// </summary>
	private void OnApplicationPause() {
        Utility.Log("Application paused. Releasing finger!");
		FingerReleased();
	}
	
	public bool IsInvincible(){
		return false;
	}


    public bool IsPressed() {
		
        if(MainScript.instance.showMenu) return false;
		
		HandleTouch();



        if(!isEnabled)
            return false;

		// In offset mode the player counts as pressed even with no finger down.
		if(!useOffset)
			return fingerId != -1;
		else{
			return true;
		}
	}


    public Vector3 GetWorldPosition() {
		HandleTouch();
		
		//clamp position
		var worldPos = new Vector3(Mathf.Clamp(screenPos.x, - allowedArea.x, allowedArea.x), Mathf.Clamp(screenPos.y, - allowedArea.y, allowedArea.y), 0);
		
		// With the camera locked to the player the target is not clamped.
		if(MainScript.instance.cameraLockedToPlayer){
			worldPos = screenPos;
		}

        return worldPos;
    }

    public void SetEnabled(bool value){
        // Only affects IsPressed; the position is still computed.
        isEnabled = value;
    }

    public bool IsControllableInWinningState {
        get { return false; }
    }
}
