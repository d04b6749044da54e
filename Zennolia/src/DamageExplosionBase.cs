/*
 * Stats come from a stat table, found by lowercased key or passed in, and set only max damage and
 * push force. GenerateExplosion records each hit root in a set, then gives damageable colliders a
 * pooled DamageInfo and other rigidbodies only an impulse.
 */
using System.Collections.Generic;
using UnityEngine;
using CustomExtensions;

/// <summary>
/// A blast: every damageable thing within the push radius takes damage falling from max at the
/// epicenter to min at the edge, and rigidbodies are pushed away.
/// </summary>
[System.Serializable]
public class DamageExplosionBase
{
	public int _explosionID;
	public GameObject _damageSource;
	public GameObject _damageDealer;
	public Entity _damageDealerEntity;
	public GameObject parentObject;
	public float _minDamage;
	public float _maxDamage;
	public float _pushRadius = 10f;
	public float _pushForceAtEpicenter;

	public void SynchronizeValues(string key)
	{
		IStatTable statTable;
		if (key != null && Singleton<EntityStatManager>.Instance.BaseStatTables.TryGetValue(key.ToLower(), out statTable))
		{
			SynchronizeValues(statTable);
		}
	}

	public void SynchronizeValues(IStatTable statTable)
	{
		_maxDamage = statTable.GetFloat(EntityStatKeys.AreaDamage);
		_pushForceAtEpicenter = statTable.GetFloat(EntityStatKeys.AreaKnockback);
	}

	/// <summary>
	/// Each root object is hit once. With ignoreSource the source's own entity is spared.
	/// </summary>
	public void GenerateExplosion(Vector3 position, bool ignoreSource = false)
	{
		HashSet<GameObject> hitRoots = new HashSet<GameObject>();
		if (ignoreSource && _damageSource) hitRoots.Add(_damageSource.transform.root.gameObject);
		// Every hit of one blast shares this id. When none is set, a random one from 1 up is
		// drawn, so 0 is never used.
		int id = _explosionID != 0 ? _explosionID : Random.Range(1, int.MaxValue);
		foreach (Collider collider in Physics.OverlapSphere(position, _pushRadius))
		{
			IDamageCollider damageCollider = collider.GetInterfaceComponent(typeof(IDamageCollider)) as IDamageCollider;
			GameObject root = damageCollider != null ? damageCollider.rootParent : collider.transform.root.gameObject;
			// Add fails for a root that was already hit or for the spared source, so that root's
			// later colliders are skipped.
			if (!hitRoots.Add(root)) continue;
			// Falloff is linear in the distance to the collider's pivot. With radius 10 and
			// distance 4 it is 0.6, so min 5 and max 25 deal 17.
			float falloff = 1f - Mathf.Clamp01(Vector3.Distance(position, collider.transform.position) / _pushRadius);
			Vector3 direction = (collider.transform.position - position).normalized;
			// A damage collider that cannot be damaged now falls through to the rigidbody push
			// below.
			if (damageCollider != null && damageCollider.canBeDamaged)
			{
				DamageInfo damage = DamageInfo.NewObject();
				damage._damageID = id;
				damage._damageValue = Mathf.Lerp(_minDamage, _maxDamage, falloff);
				damage._damageTypes.Add(DamageTypes.Explosion);
				damage._pointOfDamage = collider.transform.position;
				damage._incomingDamageDirection = direction;
				// Without a dealer set, the source is credited.
				damage._damageDealingObject = _damageDealer ? _damageDealer : _damageSource;
				damage._damageDealingEntity = _damageDealerEntity;
				if (_pushForceAtEpicenter > 0f)
				{
					damage._dealKnockback = true;
					// Knockback shrinks with falloff and reaches zero at the radius edge.
					damage._knockbackForce = direction * _pushForceAtEpicenter * falloff;
				}
				damageCollider.DealDamage(damage);
			}
			else if (collider.attachedRigidbody)
			{
				collider.attachedRigidbody.AddForce(direction * _pushForceAtEpicenter * falloff, ForceMode.Impulse);
			}
		}
	}
}
