/*
 * The first instance to wake becomes the singleton and keeps that role; it raises OnFinalLevelWon
 * through Utility.Trigger.
 */
using UnityEngine;

public class CallbackHandler : MonoBehaviour
{
    public static CallbackHandler instance = null;

    public event Callback OnFinalLevelWon;

    void Awake()
    {
        if (!instance)
        {
            instance = this;
        }

    }

    public void TriggerFinalLevelWon()
    {
        Utility.Trigger(OnFinalLevelWon);
    }

}
