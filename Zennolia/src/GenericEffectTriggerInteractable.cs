/*
 * Spawns a pooled effect once the accumulated damage passes a threshold, then waits out a
 * cooldown. It can also trigger when a weakened object hits it fast enough. The spawned effect
 * receives this object's tier and, from damage, the dealing object.
 */
using CustomExtensions;
using UnityEngine;

public class GenericEffectTriggerInteractable : InteractableObject, IDamageCollider
{
	public float damageToTrigger;
	public float cooldownTime;
	public GameObject effectObj;
	public bool useDamagePoint;
	public Transform objCenter;
	public Transform effectPoint;
	public bool activateAtStart;
	public bool triggerFromStunnedImpact;
	public float minImpactVelocity;
	private GameObject _activeEffect;
	private float _accruedDamage;
	private float _minImpactVelocitySqr;
	private int _tier;
	private float _timeOfLastTrigger = float.MinValue;
	private void Start()
	{
		if (activateAtStart)
		{
			// A start trigger also begins the cooldown, since Trigger records the time.
			Trigger(effectPoint.position, effectPoint.forward);
		}
		// Squared once here so that collisions compare squared speeds without a square root.
		_minImpactVelocitySqr = minImpactVelocity * minImpactVelocity;
	}

	public override void AssignTier(int tier)
	{
		_tier = tier;
	}

	private void Trigger(Vector3 spawnPoint, Vector3 spawnDir, GameObject damageOriginatorObj = null)
	{
		_timeOfLastTrigger = Time.time;
		// Accumulation restarts from zero after every trigger.
		_accruedDamage = 0f;
		GameObject effect = base.gameObject.InstantiatePooled(effectObj, spawnPoint, Quaternion.LookRotation(spawnDir));
		InteractableObject effectInteractable = effect.GetComponentInChildren<InteractableObject>();
		if (effectInteractable != null)
		{
			effectInteractable.AssignTier(_tier);
		}
		DamageStream damageStream = effect.GetComponent<DamageStream>();
		if (damageStream)
		{
			damageStream.DamageOriginator = damageOriginatorObj;
		}
	}

	public bool DealDamage(DamageInfo damage, bool recycleIfInvalid)
	{
		// Damage arriving during the cooldown is discarded, not saved up.
		if (Time.time - _timeOfLastTrigger > cooldownTime)
		{
			_accruedDamage += damage._damageValue;
			// The comparison is strict. Example: with threshold 50, hits of 30 and 25 total 55 and
			// trigger, but exactly 50 does not.
			if (_accruedDamage > damageToTrigger)
			{
				Vector3 spawnPoint = (useDamagePoint ? damage._pointOfDamage : effectPoint.position);
				Vector3 spawnDir = (useDamagePoint ? (damage._pointOfDamage - objCenter.position) : effectPoint.forward);
				Trigger(spawnPoint, spawnDir, damage._damageDealingObject);
			}
		}
		damage.Recycle();
		return true;
	}

	public bool CanReceiveDamage(Vector3 damageDirection)
	{
		return true;
	}

	public GameObject rootParent
	{
		get
		{
			if (this != null)
			{
				return base.gameObject;
			}
			return null;
		}
	}

	public void OnCollisionEnter(Collision info)
	{
		if (!triggerFromStunnedImpact)
		{
			return;
		}
		// Only the first contact is used, and the root parent of the object that hit it is what
		// gets checked.
		GameObject impactObject = info.contacts[0].otherCollider.transform.GetRootParent().gameObject;
		if (info.relativeVelocity.sqrMagnitude > _minImpactVelocitySqr && ValidImpactObject(impactObject))
		{
			Vector3 spawnPoint = (useDamagePoint ? info.contacts[0].point : effectPoint.position);
			Vector3 spawnDir = (useDamagePoint ? (info.contacts[0].point - objCenter.position) : effectPoint.forward);
			// Collision triggers pass no originator to the effect.
			Trigger(spawnPoint, spawnDir);
		}
	}

	private bool ValidImpactObject(GameObject other)
	{
		IStunnedProperties stunnedProperties = null;
		Entity otherEntity = other.GetComponent<Entity>();
		// An entity's damage component supplies the stunned state; other objects are asked for an
		// IStunnedProperties component directly.
		stunnedProperties = ((!otherEntity) ? (other.GetComponent(typeof(IStunnedProperties)) as IStunnedProperties) : (otherEntity.damage as IStunnedProperties));
		if (stunnedProperties != null)
		{
			return stunnedProperties.IsWeakened();
		}
		return false;
	}

	public bool canBeDamaged => true;
}
