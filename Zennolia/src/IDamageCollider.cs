using UnityEngine;

/// <summary>
/// Anything a hit can land on: a body part of an entity, a prop, a door.
/// </summary>
public interface IDamageCollider
{
	bool DealDamage(DamageInfo damage, bool ignoreFilters = true);
	bool CanReceiveDamage(Vector3 direction);
	GameObject rootParent { get; }
	bool canBeDamaged { get; }
}
