/*
 * A no-op IDamageModule: it reports fixed full health and no shields, ignores every damage, shield
 * and invincibility call, and never stuns, weakens or accepts a status effect.
 */
using UnityEngine;

public class DummyDamageModule : IDamageModule
{
	public Entity _lastThrownByEntity;

    /// <summary>
    /// Health readings are constant at 100 of 100 with a ratio of 1, so callers always see an
    /// undamaged target.
    /// </summary>
    public float currentEffectiveHealth { get { return 100; } }

    public float maximumHealth { get { return 100; } }

    public float healthDamage { get { return 0; } }

    public float currentShields { get { return 0; } }

    public float maximumShields { get { return 0; } }

    /// <summary>
    /// Virtual so a subclass can report low health; every other reading here is fixed.
    /// </summary>
    public virtual bool isLowHealth { get { return false; } }

    public float maxShieldsSansOvercharged { get { return 0; } }

    public float overchargedShieldsAmount { get { return 0; } }

    public float healthPercentage { get { return 1; } }

    public float shieldPercentage { get { return 0; } }

    public float overchargedHealth { get { return 0; } }

    // Events.
    public event System.Action OnTakeDamage;

    public void DisableDamageColliders()
    {
    }

    public void EnableDamageColliders()
    {
    }

    public void DealDamage(DamageInfo damage)
    {
    }

    public void ProcessFriendlyFire(DamageInfo damage)
    {
    }

    public void HandleDamageTriggerCollision(DamageCollider damageCollider, Collider otherCollider, GameObject otherObject)
    {
    }

    public void SetCurHealth(float newHealth)
    {
    }

    public void UpdateHealth(float healthChange)
    {
    }

    public void NotifyShieldsChanged(bool setToMax)
    {
    }

    public bool IsStunned()
    {
        return false;
    }

    public bool IsWeakened()
    {
        return false;
    }

    public void SetUnkillable(bool state)
    {
    }

    public void SetInvincible(bool state, bool setFlash = true)
    {
    }

    public void ToggleInvincible(bool state)
    {
    }

    public void SetShieldsInvincible(bool state)
    {
    }

    public void SetShieldsEnabled(bool enabled)
    {
    }

    public void RechargeShields()
    {
    }

    /// <summary>
    /// Always reports that the effect was not applied.
    /// </summary>
    public bool InflictStatusEffect(IStatusEffectInstanceData statusEffectData)
    {
        return false;
    }

    public bool StatusEffectActive(StatusEffects statusEffect)
    {
        return false;
    }

    public void ApplyStatTable()
    {
    }

    // Events.
    public event System.Action<Collision, Entity> OnCollisionEnterEvent;

	#region IModule implementation
	/// <summary>
	/// The only state this module keeps: the last entity that threw this object, stored in the
	/// public field.
	/// </summary>
	public Entity LastThrownByEntity
	{
		get { return _lastThrownByEntity; }
		set { _lastThrownByEntity = value; }
	}
	#endregion
}
