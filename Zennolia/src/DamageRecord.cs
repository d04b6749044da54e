using System;
using UnityEngine;

// Here to store data about a single step of damage.
[Serializable]
public class DamageRecord
{
	/// <summary>
	/// Pointer to the source entity, most likely a ship.
	/// </summary>
	public Entity sourceEntity;
	/// <summary>
	/// Actual damage dealt to the target.
	/// </summary>
	public float damage;
	/// <summary>
	/// The time at which the damage was dealt to the target.
	/// </summary>
	public float timeStamp;
	
	
	/// <summary>
	/// A null DamageInfo leaves every field at its default.
	/// </summary>
	public DamageRecord(DamageInfo damageInfo)
	{
		if (damageInfo != null)
		{
			// The source is the originator, then the dealing entity, then an Entity on the dealing
			// object, and may stay null. Damage is read from _damageInflicted, not _damageValue.
			sourceEntity = damageInfo._damageOriginator != null ? damageInfo._damageOriginator : damageInfo._damageDealingEntity;
			sourceEntity = sourceEntity == null && damageInfo._damageDealingObject != null ? damageInfo._damageDealingObject.GetComponent<Entity>() : sourceEntity;
			damage = damageInfo._damageInflicted;
			timeStamp = Time.time;
		}
	}
}
