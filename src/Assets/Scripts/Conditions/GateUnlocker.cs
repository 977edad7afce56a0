/*
 * Registers itself under the "GateUnlock" key in the shared Condition dictionary and checks the
 * player's collected dots and collectables every frame. Once either count reaches its threshold it
 * triggers the current gate's spawn one time. It re-arms only when the player holds no dots and
 * too few collectables.
 */
using UnityEngine;

public class GateUnlocker : Condition
{
    public static GateUnlocker instance;
    private bool gateTriggered;

    void Awake()
    {
        instance = this;

        // Overwriting an existing key keeps a later instance from throwing on a duplicate key in
        // Dictionary.Add.
        if (!instances.ContainsKey("GateUnlock"))
            instances.Add("GateUnlock", this);
        else
            instances["GateUnlock"] = this;
    }

    public override bool ConditionMet(string info = "")
    {
        // Only dots count here, so collectables alone can trigger the gate in Update but do not
        // satisfy this condition.
        return Player.instance.collectedDots.Count >= dotsNeededToUnlockGate;
    }

    public int dotsNeededToUnlockGate = 9;
    public int collectablesNeededToUnlockGate = 4;

    void Update()
    {
        if (Player.instance.collectedDots.Count == 0 && !ConditionMet() &&
            Player.instance.collectedCollectables.Count < collectablesNeededToUnlockGate)
            Reset();
        

        // The flag makes the spawn fire once per arming instead of every frame.
        if (!gateTriggered)
        {
            if (Player.instance.collectedDots.Count >= dotsNeededToUnlockGate ||
                Player.instance.collectedCollectables.Count >= collectablesNeededToUnlockGate)
            {
                TriggerGate();
            }
        }
    }

    public void TriggerGate()
    {
        gateTriggered = true;
        Gate.currentInstance.GetComponent<SpawnBehaviour>().TriggerSpawn(true);
    }

    void Reset()
    {
        gateTriggered = false;
    }
}
