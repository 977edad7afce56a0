/*
 * Fills Progress while the player stays in the trigger and plays sounds on enter, exit and
 * completion. Once Progress reaches 1 it stays there, and the player is ignored from then on.
 */
using UnityEngine;

// Fills Progress to 1 while the player is over it; the enemies linked to it act on Progress.
public class Switch : MonoBehaviour
{
    public float activationDuration = 1;

    public float Progress { get; protected set; }

    bool playerInside;

    void OnTriggerEnter2D(Collider2D other)
    {
        if (other.tag != Tags.Player || Progress >= 1)
            return;
        playerInside = true;
        AudioManager.instance.PlaySound3D(SoundEvents.switchEntered, transform.position);
    }

    void OnTriggerExit2D(Collider2D other)
    {
        // After activation playerInside is already false, so leaving then plays no sound.
        if (other.tag != Tags.Player || !playerInside)
            return;
        playerInside = false;
        if (Progress < 1)
            AudioManager.instance.PlaySound3D(SoundEvents.switchExited, transform.position);
    }

    void Update()
    {
        if (!playerInside || Progress >= 1)
            return;

        // Progress advances by game delta time: at 1/60 s a frame with activationDuration 1 it
        // fills in 60 frames. Leaving early keeps the partial value.
        Progress = Mathf.Min(1, Progress + MainScript.instance.CurrentDeltaTime / activationDuration);
        if (Progress >= 1)
        {
            playerInside = false;
            AudioManager.instance.PlaySound3D(SoundEvents.switchActivated, transform.position);
        }
    }
}
