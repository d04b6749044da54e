/*
 * Turns collisions reported for a body part into impact damage on the DamageModule beside it. Init
 * caches the module and status effect handler, and Attach/DetachCollisionEffects switch processing
 * on and off. ProcessCollision reports every impact to the status effects before the impact is
 * checked against the damage threshold.
 */
using UnityEngine;

/// <summary>
/// Beside a DamageModule: tells its status effects of each impact and hurts its entity when a body
/// part hits something hard enough.
/// </summary>
public class CollisionDamageHandler : MonoBehaviour
{
	public float minImpactVelocity = 15f;
	public float damagePerImpactVelocity = 1f;
	public GameObject collisionEffect;

	private DamageModule _damageModule;
	private DamageModuleStatusEffectHandler _statusEffectHandler;
	/// <summary>
	/// Starts false, so collisions are ignored until AttachCollisionEffects is called.
	/// </summary>
	private bool _active;

	public void Init()
	{
		_damageModule = GetComponent<DamageModule>();
		_statusEffectHandler = GetComponent<DamageModuleStatusEffectHandler>();
	}

	public void AttachCollisionEffects()
	{
		_active = true;
	}

	public void DetachCollisionEffects()
	{
		_active = false;
	}

	public void ProcessCollision(Collision collision, DamageCollider damageCollider, DamageCollider otherDamageCollider, Entity otherEntity)
	{
		// Also does nothing when Init has not run or found no DamageModule.
		if (!_active || !_damageModule) return;
		float impact = collision.relativeVelocity.magnitude;
		if (_statusEffectHandler) _statusEffectHandler.OnCollisionNotification(collision.collider, impact);
		if (impact <= minImpactVelocity) return;
		Vector3 point = collision.contacts.Length > 0 ? collision.contacts[0].point : transform.position;
		if (collisionEffect) Instantiate(collisionEffect, point, Quaternion.identity);
		DamageInfo damage = DamageInfo.NewObject();
		damage._damageID = collision.collider.GetInstanceID();
		// Only speed above the threshold counts: with the defaults, an impact of 20 gives (20 −
		// 15) × 1 = 5 damage, while exactly 15 is stopped by the check above.
		damage._damageValue = (impact - minImpactVelocity) * damagePerImpactVelocity;
		damage._damageTypes.Add(DamageTypes.Impact);
		damage._pointOfDamage = point;
		damage._damageDealingObject = collision.gameObject;
		damage._damageDealingEntity = otherEntity;
		_damageModule.DealDamage(damage);
	}

	/// <summary>
	/// Touching a trigger does not hurt.
	/// </summary>
	public void ProcessTriggerCollision(DamageCollider damageCollider, Collider otherCollider, GameObject otherObject)
	{
	}
}
