/*
 * Moves the player from its current position by the device's x/y acceleration times deltaTime
 * times 65 and always reports pressed; for example, x 0.5 at deltaTime 0.02 moves the player 0.65
 * units.
 */
using UnityEngine;
using EasyInput;

public class PlayerTiltController : MonoBehaviour, IPlayerController {
    
    const float speed = 65;



    bool IPlayerController.IsPressed() {
        return true;
    }


    bool IPlayerController.IsInvincible(){
        return false;
    }

    Vector3 IPlayerController.GetWorldPosition() {
        Vector3 offset = new Vector2(Input.acceleration.x, Input.acceleration.y) * Time.deltaTime * speed;

        return Player.instance.transform.position + offset;
    }

    void IPlayerController.SetEnabled(bool value){
    }

    bool IPlayerController.IsControllableInWinningState {
        get { return false; }
    }
}
