/*
 * Health, shields and status effects of an entity. Damage comes in through DealDamage or through
 * damage-collider trigger contacts, and listeners subscribe to OnTakeDamage and
 * OnCollisionEnterEvent. Invincibility, unkillable state and shields are switched by explicit
 * calls.
 */
using UnityEngine;

public interface IDamageModule : IModule
{
	float currentEffectiveHealth { get; }
	float maximumHealth { get; }
	float healthDamage { get; }
	float currentShields { get; }
	float maximumShields { get; }
	bool isLowHealth { get; }
	float maxShieldsSansOvercharged { get; }
	float overchargedShieldsAmount { get; }
	float healthPercentage { get; }
	float shieldPercentage { get; }
	float overchargedHealth { get; }
	/// <summary>
	/// Settable, so a thrower can record itself on the entity it throws.
	/// </summary>
	Entity LastThrownByEntity { get; set; }

	event System.Action OnTakeDamage;
	event System.Action<Collision, Entity> OnCollisionEnterEvent;

	void DisableDamageColliders();
	void EnableDamageColliders();
	void DealDamage(DamageInfo damage);
	void ProcessFriendlyFire(DamageInfo damage);
	void HandleDamageTriggerCollision(DamageCollider damageCollider, Collider otherCollider, GameObject otherObject);
	void SetCurHealth(float newHealth);
	void UpdateHealth(float healthChange);
	void NotifyShieldsChanged(bool setToMax);
	bool IsStunned();
	bool IsWeakened();
	void SetUnkillable(bool state);
	/// <summary>
	/// setFlash defaults to true; pass false to change invincibility without that visual.
	/// </summary>
	void SetInvincible(bool state, bool setFlash = true);
	void ToggleInvincible(bool state);
	void SetShieldsInvincible(bool isInvincible);
	void SetShieldsEnabled(bool enable);
	void RechargeShields();
	/// <summary>
	/// The pooled instance passed here has a processing flag that a handler sets while it owns the
	/// instance.
	/// </summary>
	bool InflictStatusEffect(IStatusEffectInstanceData statusEffectData);
	bool StatusEffectActive(StatusEffects statusEffect);
}
