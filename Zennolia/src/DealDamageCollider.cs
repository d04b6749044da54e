/*
 * Deals repeated damage to whatever enters its trigger volume, for a limited lifetime. The entity
 * and simple trigger callbacks add and remove targets in three dictionaries: entities, damage
 * colliders, and rigidbodies that only receive knockback. Each target is wrapped in a pooled
 * tracker that holds its last hit time. Every Update walks the three dictionaries, hits each
 * target whose interval has passed, and drops targets that have gone invalid. Pool enable
 * schedules the timed kill and spawns the effect, and pool disable returns every tracker so a
 * reused instance starts empty.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using CustomExtensions;

public class DealDamageCollider : InteractableObject, IEntityTriggerCollisionListener, ISimpleTriggerCollisionListener
{
	/// <summary>
	/// Seconds before the object returns itself to the pool; -1 keeps it alive until something else
	/// removes it.
	/// </summary>
	public float lifetime;
	/// <summary>
	/// Minimum seconds between two hits on the same target, measured separately for each tracked
	/// target.
	/// </summary>
	public float damageIntervalPerObject;
	public DirectDamage damageData;
	public SimpleCameraShakeEvent stunCameraShake;
	public GameObject effectObj;
	/// <summary>
	/// When set, an entity is dropped from tracking after its first hit, so it is hit once per
	/// entry.
	/// </summary>
	public bool runOnce;
	public List<string> stunTags = new List<string>();
	public List<string> ignoredTags = new List<string>();
	/// <summary>
	/// Optional; when present and inactive, Update deals no damage, but targets are still tracked
	/// by the trigger callbacks.
	/// </summary>
	private TrackableObject _trackableObj;
	/// <summary>
	/// Keyed by the entity's own instance ID.
	/// </summary>
	private Dictionary<int, TrackedEntity> _affectedEntities = new Dictionary<int, TrackedEntity>();
	/// <summary>
	/// Keyed by the root parent's instance ID, so several colliders on one object share a single
	/// entry and a single interval.
	/// </summary>
	private Dictionary<int, TrackedDamageCollider> _affectedDamageColliders = new Dictionary<int, TrackedDamageCollider>();
	private Dictionary<int, TrackedRigidbody> _affectedRigidbodies = new Dictionary<int, TrackedRigidbody>();
	/// <summary>
	/// Pooled wrapper pairing an entity with the time it was last hit.
	/// </summary>
	public class TrackedEntity : ReusableObjectBase<TrackedEntity>, IEquatable<TrackedEntity>
	{
		public float lastDamageTime;
		public Entity entity;
		public TrackedEntity SetTrackedEntity(Entity newEntity)
		{
			// float.MinValue makes the first interval check in Update pass at once, because
			// Time.time minus it is a huge positive number.
			lastDamageTime = float.MinValue;
			entity = newEntity;
			return this;
		}

		public bool Equals(TrackedEntity other)
		{
			return entity == other.entity;
		}

		/// <summary>
		/// Clears the reference so a pooled tracker does not keep a removed entity alive.
		/// </summary>
		public override void ObjectPoolRecycle()
		{
			entity = null;
		}
	}

	public class TrackedDamageCollider : ReusableObjectBase<TrackedDamageCollider>, IEquatable<TrackedDamageCollider>
	{
		public float lastDamageTime;
		public IDamageCollider damageCollider;
		public TrackedDamageCollider SetTrackedDamageCollider(IDamageCollider newDamageCollider)
		{
			lastDamageTime = float.MinValue;
			damageCollider = newDamageCollider;
			return this;
		}

		public bool Equals(TrackedDamageCollider other)
		{
			return damageCollider == other.damageCollider;
		}

		public override void ObjectPoolRecycle()
		{
			damageCollider = null;
		}
	}

	public class TrackedRigidbody : ReusableObjectBase<TrackedRigidbody>, IEquatable<TrackedRigidbody>
	{
		public float lastDamageTime;
		public Rigidbody rigidbody;
		public TrackedRigidbody SetTrackedRigidbody(Rigidbody newRigidbody)
		{
			lastDamageTime = float.MinValue;
			rigidbody = newRigidbody;
			return this;
		}

		public bool Equals(TrackedRigidbody other)
		{
			return rigidbody == other.rigidbody;
		}

		public override void ObjectPoolRecycle()
		{
			rigidbody = null;
		}
	}

	public void OnEntityTriggerEnter(Entity triggerEntity)
	{
		// Ignored tags are only checked on entry; an ignored object is never tracked.
		foreach (string ignoredTag in ignoredTags)
		{
			if (CYTagsManager.CheckTag(triggerEntity.gameObject, ignoredTag))
			{
				return;
			}
		}
		int instanceID = triggerEntity.GetInstanceID();
		// Re-entering while already tracked keeps the existing tracker and its last hit time.
		if (!_affectedEntities.ContainsKey(instanceID))
		{
			_affectedEntities.Add(instanceID, ReusableObjectBase<TrackedEntity>.NewObject().SetTrackedEntity(triggerEntity));
		}
	}

	public void OnEntityTriggerExit(Entity triggerEntity)
	{
		int instanceID = triggerEntity.GetInstanceID();
		// Recycle the tracker before removing it so it goes back to the pool.
		if (_affectedEntities.TryGetValue(instanceID, out var tracked))
		{
			tracked.Recycle();
			_affectedEntities.Remove(instanceID);
		}
	}

	public void OnSimpleTriggerEnter(SimpleCollisionObject simpleObject)
	{
		foreach (string ignoredTag in ignoredTags)
		{
			if (CYTagsManager.CheckTag(simpleObject.gameObject, ignoredTag))
			{
				return;
			}
		}
		// Objects with an IDamageCollider take damage; all other objects can only be pushed.
		IDamageCollider damageCollider = simpleObject.GetInterfaceComponent(typeof(IDamageCollider)) as IDamageCollider;
		if (damageCollider != null)
		{
			int instanceID = simpleObject.transform.GetRootParent().GetInstanceID();
			if (!_affectedDamageColliders.ContainsKey(instanceID))
			{
				_affectedDamageColliders.Add(instanceID, ReusableObjectBase<TrackedDamageCollider>.NewObject().SetTrackedDamageCollider(damageCollider));
			}
		}
		else
		{
			// Rigidbodies are tracked only when the damage data deals knockback; otherwise such
			// objects are ignored.
			if (!damageData._dealsKnockback)
			{
				return;
			}
			Rigidbody simpleCollisionObjectRigidbody = GetSimpleCollisionObjectRigidbody(simpleObject);
			if (simpleCollisionObjectRigidbody != null)
			{
				int instanceID = simpleCollisionObjectRigidbody.transform.GetRootParent().GetInstanceID();
				if (!_affectedRigidbodies.ContainsKey(instanceID))
				{
					_affectedRigidbodies.Add(instanceID, ReusableObjectBase<TrackedRigidbody>.NewObject().SetTrackedRigidbody(simpleCollisionObjectRigidbody));
				}
			}
		}
	}

	public void OnSimpleTriggerExit(SimpleCollisionObject simpleObject)
	{
		// Exit repeats the lookup that entry used so that it reaches the same key.
		IDamageCollider damageCollider = simpleObject.GetInterfaceComponent(typeof(IDamageCollider)) as IDamageCollider;
		if (damageCollider != null)
		{
			int instanceID = simpleObject.transform.GetRootParent().GetInstanceID();
			if (_affectedDamageColliders.TryGetValue(instanceID, out var tracked))
			{
				tracked.Recycle();
				_affectedDamageColliders.Remove(instanceID);
			}
		}
		else
		{
			if (!damageData._dealsKnockback)
			{
				return;
			}
			Rigidbody simpleCollisionObjectRigidbody = GetSimpleCollisionObjectRigidbody(simpleObject);
			if (simpleCollisionObjectRigidbody != null)
			{
				int instanceID = simpleCollisionObjectRigidbody.transform.GetRootParent().GetInstanceID();
				if (_affectedRigidbodies.TryGetValue(instanceID, out var tracked))
				{
					tracked.Recycle();
					_affectedRigidbodies.Remove(instanceID);
				}
			}
		}
	}

	private void Start()
	{
		// Must run before any damage is generated, since GenerateDamage and the knockback lookup
		// read from damageData.
		damageData.SynchronizeValues(_lookupKey);
		_trackableObj = GetComponent<TrackableObject>();
	}

	private void OnPoolEnable()
	{
		if (lifetime != -1f)
		{
			// Unity's string-based Invoke calls Kill after lifetime seconds.
			Invoke("Kill", lifetime);
		}
		if (effectObj)
		{
			base.gameObject.InstantiatePooled(effectObj, base.transform.position, base.transform.rotation);
		}
	}

	private void Kill()
	{
		base.gameObject.DestroyPooled(base.gameObject);
	}

	private void Update()
	{
		if (_trackableObj && !_trackableObj.isActive)
		{
			return;
		}
		// One pooled key list is reused for all three passes: cleared between passes and recycled
		// at the end.
		ReusableContainer<List<int>, int> staleKeys = ReusablePrioritizedObjectBase<ReusableContainer<List<int>, int>>.NewObject();
		foreach (KeyValuePair<int, TrackedEntity> affectedEntity in _affectedEntities)
		{
			// Destroyed or invalid entities are queued for removal instead of hit.
			if (affectedEntity.Value.entity == null || !affectedEntity.Value.entity.gameObject.IsValid())
			{
				staleKeys.Add(affectedEntity.Key);
				continue;
			}
			// Example: with interval 0.5, a target last hit at 3.0 is hit again on the first frame
			// after 3.5.
			if (Time.time - affectedEntity.Value.lastDamageTime > damageIntervalPerObject)
			{
				affectedEntity.Value.lastDamageTime = Time.time;
				DamageInfo damageInfo = GenerateDamage(affectedEntity.Value.entity.transform.position);
				affectedEntity.Value.entity.damage.DealDamage(damageInfo);
				if (runOnce)
				{
					staleKeys.Add(affectedEntity.Key);
				}
			}
		}
		// Removal runs after the loop because changing a Dictionary while enumerating it throws.
		for (int i = 0; i < staleKeys.container.Count; i++)
		{
			int key = staleKeys.container[i];
			_affectedEntities[key].Recycle();
			_affectedEntities.Remove(key);
		}
		staleKeys.Clear();
		foreach (KeyValuePair<int, TrackedDamageCollider> affectedDamageCollider in _affectedDamageColliders)
		{
			if (affectedDamageCollider.Value.damageCollider == null || !affectedDamageCollider.Value.damageCollider.rootParent.IsValid())
			{
				staleKeys.Add(affectedDamageCollider.Key);
				continue;
			}
			if (Time.time - affectedDamageCollider.Value.lastDamageTime > damageIntervalPerObject)
			{
				affectedDamageCollider.Value.lastDamageTime = Time.time;
				// The second argument is passed as recycleIfInvalid.
				affectedDamageCollider.Value.damageCollider.DealDamage(GenerateDamage(affectedDamageCollider.Value.damageCollider.rootParent.transform.position), true);
			}
		}
		for (int j = 0; j < staleKeys.container.Count; j++)
		{
			int key = staleKeys.container[j];
			_affectedDamageColliders[key].Recycle();
			_affectedDamageColliders.Remove(key);
		}
		staleKeys.Clear();
		foreach (KeyValuePair<int, TrackedRigidbody> affectedRigidbody in _affectedRigidbodies)
		{
			// Rigidbodies are only checked for null, since they are pushed rather than damaged.
			if (affectedRigidbody.Value.rigidbody == null)
			{
				staleKeys.Add(affectedRigidbody.Key);
			}
			else if (Time.time - affectedRigidbody.Value.lastDamageTime > damageIntervalPerObject)
			{
				affectedRigidbody.Value.lastDamageTime = Time.time;
				DealKnockbackAgainstRigidbody(affectedRigidbody.Value.rigidbody);
			}
		}
		for (int k = 0; k < staleKeys.container.Count; k++)
		{
			int key = staleKeys.container[k];
			_affectedRigidbodies[key].Recycle();
			_affectedRigidbodies.Remove(key);
		}
		staleKeys.Recycle();
	}

	private DamageInfo GenerateDamage(Vector3 damagedPosition)
	{
		// The damage direction points from this collider toward the target, and this collider's
		// position is passed as the origin.
		DamageInfo damageInfo = damageData.GenerateStubDamageInfo(damagedPosition - base.transform.position, base.transform.position);
		damageInfo._damageID = base.gameObject.GetInstanceID();
		// The camera shake plays once for every hit generated, on every target.
		Singleton<CameraShakeManager>.Instance.PlayShakeEvent(stunCameraShake);
		return damageInfo;
	}

	private void DealKnockbackAgainstRigidbody(Rigidbody rigidbodyTarget)
	{
		// Without a Knockback status effect in the damage data, rigidbodies are not pushed at all.
		StatusEffectDamageData statusEffectDamageData = damageData.LookupStatusEffect(StatusEffects.Knockback);
		if (statusEffectDamageData != null)
		{
			Vector3 direction = (rigidbodyTarget.position - base.transform.position).normalized;
			KnockbackStatusEffectData knockbackStatusEffectData = statusEffectDamageData.GenerateStatusEffectData(direction) as KnockbackStatusEffectData;
			ApplyForceOverTime applyForceOverTime = rigidbodyTarget.GetComponent<ApplyForceOverTime>();
			// The force component is added on demand the first time a rigidbody is pushed.
			if (applyForceOverTime == null)
			{
				applyForceOverTime = rigidbodyTarget.gameObject.AddComponent<ApplyForceOverTime>();
			}
			applyForceOverTime.ApplyForce(knockbackStatusEffectData._knockbackForce, base.transform.position, ForceMode.VelocityChange, knockbackStatusEffectData._lifetime);
		}
	}

	private bool ValidStunTarget(Entity damaged)
	{
		foreach (string stunTag in stunTags)
		{
			if (CYTagsManager.CheckTag(damaged.gameObject, stunTag))
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Returns every tracker to the pool and empties the dictionaries so a reused instance does not
	/// carry over old targets.
	/// </summary>
	public void OnPoolDisable()
	{
		if (_affectedEntities.Count > 0)
		{
			foreach (KeyValuePair<int, TrackedEntity> affectedEntity in _affectedEntities)
			{
				affectedEntity.Value.Recycle();
			}
			_affectedEntities.Clear();
		}
		if (_affectedDamageColliders.Count > 0)
		{
			foreach (KeyValuePair<int, TrackedDamageCollider> affectedDamageCollider in _affectedDamageColliders)
			{
				affectedDamageCollider.Value.Recycle();
			}
			_affectedDamageColliders.Clear();
		}
		if (_affectedRigidbodies.Count <= 0)
		{
			return;
		}
		foreach (KeyValuePair<int, TrackedRigidbody> affectedRigidbody in _affectedRigidbodies)
		{
			affectedRigidbody.Value.Recycle();
		}
		_affectedRigidbodies.Clear();
	}

	private Rigidbody GetSimpleCollisionObjectRigidbody(SimpleCollisionObject simpleObject)
	{
		// Falls back to the first Rigidbody under the root parent when the touched object has none
		// of its own.
		Rigidbody result = simpleObject.GetComponent<Rigidbody>();
		if (result == null)
		{
			result = simpleObject.transform.GetRootParent().GetComponentInChildren<Rigidbody>();
		}
		return result;
	}
}
