using System;
using UnityEngine;

/// <summary>
/// How a unit dies. DamageModule asks TryContinue before death (a unit that can continue would wait
/// for it) and then HandleUnitDeath, which plays the death effect and removes the entity.
/// </summary>
public class UnitDeathBase : MonoBehaviour
{
	public GameObject deathEffect;

	protected bool _dead;

	public virtual void TryContinue(Action onNoContinue)
	{
		onNoContinue();
	}

	public virtual void HandleUnitDeath()
	{
		if (_dead) return;
		_dead = true;
		Entity entity = GetComponentInParent<Entity>();
		GameObject root = entity ? entity.gameObject : gameObject;
		if (deathEffect) Instantiate(deathEffect, root.transform.position, root.transform.rotation);
		Destroy(root);
	}

	/// <summary>
	/// Damage taken after death, as a positive amount.
	/// </summary>
	public virtual void DealPostDeathDamage(float overkill)
	{
	}

	public virtual void OnCollision(Collision collision)
	{
	}
}
