using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Sits beside a brain and runs the passive abilities on its child objects: each is initialized
/// with this controller once the entity is known, and hears every hook of the entity.
/// </summary>
public class PassivesController : MonoBehaviour
{
	public Entity _entity;

	private List<PassiveAbilityBase> _passives;

	private void Start()
	{
		GetPassives();
	}

	/// <summary>
	/// The passives under this object, initialized on first use.
	/// </summary>
	private List<PassiveAbilityBase> GetPassives()
	{
		if (_passives == null && _entity)
		{
			_passives = new List<PassiveAbilityBase>(GetComponentsInChildren<PassiveAbilityBase>());
			foreach (PassiveAbilityBase passive in _passives)
			{
				passive.Initialize(this);
			}
		}
		return _passives ?? new List<PassiveAbilityBase>();
	}

	public void OnTakeDamage(DamageInfo damage)
	{
		foreach (PassiveAbilityBase passive in GetPassives()) passive.OnTakeDamage(damage);
	}

	public void OnReachLowHealth()
	{
		foreach (PassiveAbilityBase passive in GetPassives()) passive.OnReachLowHealth();
	}

	public void OnKillEntity()
	{
		foreach (PassiveAbilityBase passive in GetPassives()) passive.OnKillEntity();
	}

	public void OnShieldsDown()
	{
		foreach (PassiveAbilityBase passive in GetPassives()) passive.OnShieldsDown();
	}

	public void OnPlayerDeath()
	{
		foreach (PassiveAbilityBase passive in GetPassives()) passive.OnPlayerDeath();
	}

	public void AddMissileOnExplodeCallbacks(MissileProperties missile)
	{
		foreach (PassiveAbilityBase passive in GetPassives()) passive.AddMissileOnExplodeCallback(missile);
	}

	public void AddBombOnExplodeCallbacks(ProjectileEffectExplodeOnDeath explosionProperties)
	{
		foreach (PassiveAbilityBase passive in GetPassives()) passive.AddBombOnExplodeCallback(explosionProperties);
	}

	public void OnForcefulGrappleRelease(GameObject heldObject, Transform grappleObjSpawnPoint)
	{
		foreach (PassiveAbilityBase passive in GetPassives()) passive.OnForcefulGrappleRelease(heldObject, grappleObjSpawnPoint);
	}
}
