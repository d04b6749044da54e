/*
 * Base class for passive abilities. Initialize stores the owning controller, subscribes
 * ApplyStatTable to the entity's stat-table change event and applies it once. Every other hook is
 * an empty virtual that subclasses override for the events they handle.
 */
using UnityEngine;

public abstract class PassiveAbilityBase : MonoBehaviour
{
    protected PassivesController _controller;

    public virtual void Initialize(PassivesController controller)
    {
        _controller = controller;

        // Removing before adding keeps a repeated Initialize from subscribing the handler twice.
        _controller._entity.onStatTableDidChange -= ApplyStatTable;
        _controller._entity.onStatTableDidChange += ApplyStatTable;

        ApplyStatTable();
    }

    public virtual void ApplyStatTable()
    {
    }

    public virtual void OnKillEntity()
    {
    }

    public virtual void OnTakeDamage(DamageInfo damage)
    {
    }

    public virtual void OnPlayerDeath()
    {
    }

    public virtual void OnReachLowHealth()
    {
    }

    public virtual void OnShieldsDown()
    {
    }

    public virtual void AddMissileOnExplodeCallback(MissileProperties missileScript)
    {
    }

    public virtual void AddBombOnExplodeCallback(ProjectileEffectExplodeOnDeath explosionProperties)
    {
    }

    public virtual void OnForcefulGrappleRelease(GameObject heldObject, Transform grappleObjSpawnPoint)
    {
    }
}
