/*
 * Object that any hit destroys when it is marked destructible, spawning a pooled effect. The hit
 * is always reported as taken.
 */
using CustomExtensions;
using UnityEngine;

public class GenericDestructibleInteractable : MonoBehaviour, IDamageCollider
{
	public bool destructible;
	public GameObject destroyedEffect;
	public Transform effectSpawnPoint;
	public bool DealDamage(DamageInfo damage, bool recycleIfInvalid)
	{
		// The damage value is not checked; any hit at all destroys it.
		if (destructible)
		{
			base.gameObject.InstantiatePooled(destroyedEffect, effectSpawnPoint.position, effectSpawnPoint.rotation);
			base.gameObject.DestroyPooled(base.gameObject);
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

	public bool canBeDamaged => destructible;
}
