using UnityEngine;

// Set off by an enemy that starts chasing the player; wakes every enemy linked to it.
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
