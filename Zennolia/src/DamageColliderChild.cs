using UnityEngine;

/// <summary>
/// A collider under a damageable object that passes the hits it takes to that object.
/// </summary>
public class DamageColliderChild : MonoBehaviour, IDamageCollider
{
	private IDamageCollider _parent;

	public void SetParent(IDamageCollider parent)
	{
		_parent = parent;
	}

	public bool DealDamage(DamageInfo damage, bool ignoreFilters = true)
	{
		return _parent != null && _parent.DealDamage(damage, ignoreFilters);
	}

	public bool CanReceiveDamage(Vector3 direction)
	{
		return _parent != null && _parent.CanReceiveDamage(direction);
	}

	public GameObject rootParent => _parent != null ? _parent.rootParent : gameObject;

	public bool canBeDamaged => _parent != null && _parent.canBeDamaged;
}
