using UnityEngine;
using CustomExtensions;

/// <summary>
/// Base class for virtual function hooks on any relevant projectile events
/// </summary>
public class ProjectileEffect : MonoBehaviour
{
    /// <summary>
    /// Set in OnPoolEnable. Overrides of OnPoolEnable must call base, or this stays null.
    /// </summary>
    protected ProjectileScript _parentProjectile;

    #region Virtual Event Hooks

    ///Execute when projectile is checked out of pool and instantiated in hierarchy.
    public virtual void OnPoolEnable(ProjectileScript parent)
    {
        _parentProjectile = parent;
    }

    /// Execute when projectile is set back into the pool and removed from hierarchy.
    public virtual void OnPoolDisable()
    {

    }

    /// Execute as event is created, right after the OnPoolEnable
    public virtual void OnSetParent(ProjectileScript parent)
    {

    }

    /// <summary>
    /// bool value determines whether or not other effect hooks are executed for classes with inheritance priorities
    /// </summary>
    public virtual bool OnImpact(GameObject otherObjParent, IDamageCollider otherDamageReceiver, Vector3 impactPoint, Collider otherCollider)
    {
        // Returning false stops the remaining effect hooks for this impact.
        return true;
    }

    ///Execute at the projectile's death, with the time before removal returned from the function
    public virtual float OnDeath()
    {
        // Returning 0 means the projectile is removed without delay.
        return 0;
    }

    /// <summary>
    /// 1f minimum, 3f maximum (for projectiles). Value is interpolation between, represented as a percentage.
    /// </summary>
    public virtual void SetChargePercent(float chargePercent, float scaleModifier)
    {

    }
    /// <summary>
    /// No-op by default; subclasses override it to react to overheat.
    /// </summary>
    public virtual void SetOverheatPercent(float overheatPercent, float scaleModifier)
    {

    }
    #endregion
}
