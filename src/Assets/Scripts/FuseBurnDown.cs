/*
 * Shrinks a fuse along x while its enemy follows the player.
 */
using UnityEngine;

public class FuseBurnDown : ChildBehaviour {

    public float duration = 6;

    float progress;
    float initialLength;
    float timeFollowing;

    void Start()
    {
        initialLength = transform.localScale.x;
    }
    protected override void Act()
    {
        timeFollowing += MainScript.instance.CurrentDeltaTime;
        // With duration 6, after 3 s of following the x scale is half its initial value; it stops
        // at zero.
        progress = Mathf.Max(0, 1 - timeFollowing / duration);
        transform.localScale = new Vector3(initialLength * (progress), transform.localScale.y, transform.localScale.z);
    }
}
