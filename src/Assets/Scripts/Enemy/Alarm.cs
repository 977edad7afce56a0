using UnityEngine;

// An alarm that an enemy sets off when it starts chasing the player (FollowEnemy). It is a Switch that jumps to
// Progress 1, so every enemy linked to it wakes up: with switchInfluence.triggerFollow it follows the player too.
public class Alarm : Switch
{
    public void Trigger(GameObject source)
    {
        if (Progress >= 1)
            return;
        Utility.Log("Alarm set off by " + source.name);
        Progress = 1;
        AudioManager.instance.PlaySound3D(SoundEvents.enemyAlarm, transform.position);
        HapticFeedback.Alarm();
    }
}
