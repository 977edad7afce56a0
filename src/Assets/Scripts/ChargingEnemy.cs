/*
 * Runs a two-state enemy that turns toward the player while charging, then rushes forward along
 * its local up axis while attacking. Update switches states through TriggerAttack and
 * TriggerCharge, each of which ignores calls made from the wrong state. It also mutes or enables
 * the proximity sound to match the state.
 */
using UnityEngine;

public class ChargingEnemy : Enemy
{
    [System.Serializable]
    public class EnemyOptions
    {
        public float rotationSpeed = 2;
        public float attackTime = 1.5f;
        public bool isRepelledByOtherEnemies = true;
    }
    public EnemyOptions enemyOptions = new EnemyOptions();

    ChargeState chargeState = ChargeState.Charging;
    float timeAttacking;
    SimpleProximityBasedSound pbs = null;

    private bool visibleSinceAttack = false;
    void Awake()
    {
        if (!pbs)
            pbs = GetComponent<SimpleProximityBasedSound>();
        Start();
        EmissionDependingOnSpeed[] eDOSs = gameObject.GetComponentsInChildren<EmissionDependingOnSpeed>();
        foreach(EmissionDependingOnSpeed eDOS in eDOSs)
        {
            // Emission effects read GetSpeed, which reports zero while charging, so they follow
            // speed only during a rush.
            eDOS.Speed = GetSpeed;
        }
        if (enemyOptions.isRepelledByOtherEnemies)
        {
            RepellingForces.instance.Register(gameObject);
        }

    }

    public float GetSpeed()
    {
        if(chargeState == ChargeState.Charging)
        {
            return 0;
        }
        return speed;
    }

    void Update()
    {
        if(chargeState == ChargeState.Charging)
        {
            if(pbs)
                pbs.multiplicator = 0;
            var relativePlayerPos = player.transform.position - transform.position;
            float maxStep = RotateTowards(enemyOptions.rotationSpeed, relativePlayerPos);
            // Attacks once the facing is within twice the step RotateTowards returned this frame.
            if (Vector2.Angle(transform.Forward2D(), relativePlayerPos) < maxStep*2)
            {
                TriggerAttack();
            }
        }
        else if(chargeState == ChargeState.Attacking)
        {
            if (pbs)
                pbs.multiplicator = 1;

            timeAttacking += MainScript.instance.CurrentDeltaTime * PlayerSpeedTime;
            // Ends the rush after attackTime, scaled by PlayerSpeedTime, or once the enemy has
            // left view after having been visible since the attack began.
            if (timeAttacking > enemyOptions.attackTime || !visible && visibleSinceAttack)
            {
                TriggerCharge();
            }
            else
            {
                Move(new Vector3(0, 1, 0), Space.Self);
            }
        }
        if(visible)
        {
            // Set after the state checks, so leaving view is only noticed on a later frame than
            // the one that first saw the enemy.
            visibleSinceAttack = true;
        }
        base.Update();
    }

    // Prepare to rush towards the player.
    private void TriggerCharge()
    {
        if (chargeState == ChargeState.Attacking)
            chargeState = ChargeState.Charging;
    }

    // Rush towards the player.
    private void TriggerAttack()
    {
        if (chargeState == ChargeState.Charging)
        {
            // Cleared so the off-screen exit rule applies only after this rush has been seen on
            // screen.
            visibleSinceAttack = false;
            chargeState = ChargeState.Attacking;
            timeAttacking = 0;
            AudioManager.instance.PlaySound3DAndForget(SoundEvents.chargeEnemyStart, transform.position);
            if (pbs)
                pbs.ResetAndStartAudio();
        }
    }
}
