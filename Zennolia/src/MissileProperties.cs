/*
 * On a hit, the missile deals damage through its explosion settings, spawns a pooled effect,
 * notifies its listeners and returns itself to the pool. SetOwner has to come after the pool's
 * enable, because OnPoolEnable clears the explode listeners that the owner's passives add.
 */
using System;
using UnityEngine;
using CustomExtensions;

/// <summary>
/// A missile that blows up on the first thing it touches. A missile fired by an entity lets the
/// entity's passives hear its explosion.
/// </summary>
public class MissileProperties : MonoBehaviour
{
	public DamageExplosionBase _explosion = new DamageExplosionBase();

	public GameObject _explosionEffect;

	public event Action<MissileProperties> OnMissileExplode;

	private GameObject _owner;

	private bool _exploded;

	public void SetOwner(Entity owner)
	{
		_owner = owner ? owner.gameObject : null;
		_explosion._damageDealer = _owner;
		_explosion._damageDealerEntity = owner;
		PassivesController passives = owner ? owner.brain.GetPassivesController() : null;
		if (passives) passives.AddMissileOnExplodeCallbacks(this);
	}

	private void OnPoolEnable()
	{
		_exploded = false;
		OnMissileExplode = null;
	}

	private void OnCollisionEnter(Collision collision)
	{
		Explode();
	}

	private void OnTriggerEnter(Collider other)
	{
		// Trigger contacts with any part of the owner's hierarchy are skipped so the missile does
		// not burst on its launcher; plain collisions have no such check.
		if (_owner && other.transform.GetRootParent().gameObject == _owner) return;
		Explode();
	}

	public void Explode()
	{
		// The flag stops later contacts from exploding it again until OnPoolEnable clears it.
		if (_exploded) return;
		_exploded = true;
		_explosion._damageSource = gameObject;
		_explosion.GenerateExplosion(transform.position);
		if (_explosionEffect) gameObject.InstantiatePooled(_explosionEffect, transform.position, Quaternion.identity);
		if (OnMissileExplode != null) OnMissileExplode(this);
		gameObject.DestroyPooled(gameObject);
	}
}
