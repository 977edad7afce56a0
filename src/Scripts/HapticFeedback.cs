/*
 * Maps game events to built-in haptic effect ids played through TouchSense.instance. The shared
 * static vibrationStrength decides the outcome per event: High picks one id, and any other
 * strength picks an alternate id or skips the event. Off suppresses every call inside Vibrate.
 * Calling Vibrate with value false stops the playing built-in effect instead of starting one.
 */
using UnityEngine;

public static class HapticFeedback
{
    public static VibrationStrength vibrationStrength = VibrationStrength.Low;

    #region static
    public static void CollectableDies()
    {
        Vibrate(101);
    }


    public static void PlayerKilled()
    {
        // Random.Range with int bounds excludes the upper bound, so the id is one of 73 to 81.
        Vibrate(Random.Range(73, 82));
    }

    public static void DotCollected()
    {
    }
    #endregion

    #region events

    public static void WitchWakeUp()
    {
        if (HighVibration)
        {
            Vibrate(28);
        }
        else {
            Vibrate(29);
        }
    }

    public static void ChargeEnemy()
    {
        if (HighVibration)
        {
            Vibrate(32);
        }
    }

    public static void BossHorn()
    {
        if (HighVibration)
        {
            Vibrate(39);
        }
        else {
            Vibrate(40);
        }
    }

    public static void TriggerTrap()
    {
        if (HighVibration)
        {
            Vibrate(24);
        }
        else {
            Vibrate(25);
        }
    }

    public static void PlayerTouched()
    {
        if (HighVibration)
        {
            Vibrate(38);
        }
    }

    public static void GateReached()
    {
        if (HighVibration)
        {
            Vibrate(40);
        }
        else {
            Vibrate(41);
        }
    }

    public static void Shot()
    {
        if (HighVibration)
        {
            Vibrate(95);
        }
    }

    public static void SwitchEntered(bool value)
    {
        // Only entering (true) vibrates; leaving is silent.
        if (value)
        {
            if (HighVibration)
                Vibrate(13);
            else 
                Vibrate(14);
        }
    }

    public static void LaserShoots(bool value)
    {
        // True starts effect 103 and false stops the current built-in effect, so a caller can pair
        // the two with its own enable and disable.
        Vibrate(103, value);
    }

    static bool HighVibration { get { return vibrationStrength == VibrationStrength.High; } }

    public static void Bounce()
    {
        if(HighVibration)
            Vibrate(95);
    }

    public static void Explosion()
    {
        Vibrate(47);
    }

    public static void Alarm()
    {
        Vibrate(64);
    }

    public static void TouchOnMenuItem()
    {
        if (HighVibration)
        {
            Vibrate(10);
        }
        else {
            Vibrate(11);
        }
    }

    public static void Vibrate(int id, bool value = true)
    {
        if (vibrationStrength == VibrationStrength.Off)
            return;

        if (value)
        {
        TouchSense.instance.playBuiltinEffect(id);
            Debug.Log("played effect with id " + id);
    }
    else {
       // The stop call takes no id, so here the id only labels the log line.
       TouchSense.instance.stopPlayingBuiltinEffect();
        Debug.Log("stopped effect with id " + id);
    }
    }
    #endregion
}
