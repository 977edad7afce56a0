/*
 * Steers by gaze: a ray from the "VRCamera" object, limited to 100 units and layer 14, is cast on
 * each Update and each GetWorldPosition call. On a hit it raises OnObjectWatched and maps the
 * hit's texture coordinate to a world position; control counts as pressed only while a hit exists
 * and the game is running.
 */
using UnityEngine;
using EasyInput;

public class PlayerVRController : MonoBehaviour, IPlayerController {
    
    GameObject centerEyeAnchor;
    public static PlayerVRController instance;


    public event GameObjectCallback OnObjectWatched;


    bool quadWatched;

    Vector3 worldPoint;

    bool IPlayerController.IsPressed() {
        return quadWatched && MainScript.instance.InGame;
    }

    bool IPlayerController.IsInvincible(){
        return false;
    }

    Vector3 IPlayerController.GetWorldPosition() {
        HandleInput(ref worldPoint);
        return worldPoint;
    }

    void IPlayerController.SetEnabled(bool value){
    }

    bool IPlayerController.IsControllableInWinningState {
        get { return false; }
    }

    void Awake(){
        instance = this;
        // HandleInput relies on this lookup having found the object.
        centerEyeAnchor = GameObject.Find("VRCamera");
    }

    void Update(){
        HandleInput(ref worldPoint);
    }

    /// <summary>
    /// For callers that don't need the viewport point.
    /// </summary>
    public bool HandleInput(ref Vector3 wp){
        Vector3 vp = Vector3.zero;

        return HandleInput(ref wp, ref vp);
    }

    public bool HandleInput(ref Vector3 wp, ref Vector3 viewportPoint) {
        
        
        
        RaycastHit hit;
        
        if(Physics.Raycast(centerEyeAnchor.transform.position, centerEyeAnchor.transform.forward,  out hit, 100, 1 << 14)) {
            
            Utility.Trigger(OnObjectWatched, hit.collider.gameObject);
            
            quadWatched = true;
        } else {
            quadWatched = false;
        }
        
        
        // On a miss, wp and viewportPoint are left unchanged, so the last gazed position is kept.
        if(quadWatched) {
            viewportPoint = hit.textureCoord;
            
            // Centers the UV on 0 and scales it by 30: (0.75, 0.5) becomes (7.5, 0).
            wp = (viewportPoint - new Vector3(.5f, .5f)) * 30;

            // Widens x by 1.92/1.08 (about 1.78), so 7.5 becomes about 13.3.
            wp = new Vector2(wp.x * 1.92f/1.08f, wp.y);

        }

        return quadWatched;
        
    }


}
