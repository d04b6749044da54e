/*
 * Puts the entity into the Stunned state for a duration, optionally spinning it, and schedules
 * UnStun to clear the state and flags.
 */
using UnityEngine;

public class EntityStunHandler : MonoBehaviour {

    public float      stunDurationOverride;
    public float      spinForce;
    public DamageModule       damageModule;

    public bool        isStunned { get; private set; }
    public bool        isWeakened { get; private set; }

    void Start()
    {
        damageModule = GetComponent<DamageModule>();
    }

    public void Stun(float stunDuration, bool weakened) {

        // Use the preset duration if we submit a zero duration
        if (stunDuration == 0) {
            stunDuration = stunDurationOverride;
        }

        // Cancelling first means a new stun restarts the timer instead of ending early.
        CancelInvoke("UnStun");

        damageModule.entity.AddEntityState(ModuleStates.Stunned);

        if (spinForce > 0) {
            damageModule.entity.mobility.ReleaseRotationLock(stunDuration);
            // With spinForce 10, the spin is (1, 10, 1), mostly about the y axis.
            damageModule.entity.mobility.angularVelocity = new Vector3(spinForce * 0.1f, spinForce, spinForce * 0.1f);
        }

        isStunned = true;
        isWeakened = weakened;

        Invoke("UnStun", stunDuration);
    }

    public void UnStun() {

        damageModule.entity.RemoveEntityState(ModuleStates.Stunned);

        isStunned = false;
        isWeakened = false;
    }
}
