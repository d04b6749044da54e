using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A body part on a DamageCollider socket: hits on it go to its entity's damage module, scaled by
/// the part's multiplier, and triggers touching it are reported there. While it can reflect, shots
/// bounce off it (parry).
/// </summary>
public class DamageCollider : MonoBehaviour, IDamageCollider
{
	public Socket socket;
	public List<Transform> damagePoints = new List<Transform>();
	public float damageMultiplier = 1f;
	public bool canReflect;
	public bool canParry;

	protected Collider _collider;

	protected virtual void Awake()
	{
		if (!socket) socket = GetComponent<Socket>();
		_collider = GetComponent<Collider>();
	}

	protected virtual void Start()
	{
	}

	public Collider collider
	{
		get { return _collider; }
	}

	public Entity entity
	{
		get { return socket && socket.bodyModule ? socket.bodyModule.entity : null; }
	}

	public bool colliderEnabled
	{
		get { return _collider && _collider.enabled; }
		set { if (_collider) _collider.enabled = value; }
	}

	public GameObject rootParent
	{
		get { return entity ? entity.gameObject : transform.root.gameObject; }
	}

	public bool canBeDamaged
	{
		get { return colliderEnabled && entity && entity.isAlive; }
	}

	public bool CanReflect
	{
		get { return canReflect && colliderEnabled; }
	}

	public bool CanParry
	{
		get { return canParry && colliderEnabled; }
	}

	/// <summary>
	/// A hit that cannot land is recycled unless the caller keeps it.
	/// </summary>
	public virtual bool DealDamage(DamageInfo damage, bool recycleIfInvalid = true)
	{
		if (!CanTakeDamage(damage._damageTypes))
		{
			if (recycleIfInvalid) damage.Recycle();
			return false;
		}
		damage._colliderDamaged = this;
		damage._damageValue *= damageMultiplier;
		entity.damage.DealDamage(damage);
		return true;
	}

	public virtual bool CanReceiveDamage(Vector3 direction)
	{
		return canBeDamaged;
	}

	public virtual bool CanTakeDamage(HashSet<DamageTypes> damageTypes = null)
	{
		return canBeDamaged;
	}

	/// <summary>
	/// Attaches an effect at one of the part's damage points.
	/// </summary>
	public void AddDamageEffect(GameObject effectPrefab)
	{
		if (damagePoints.Count == 0 || !effectPrefab) return;
		Transform point = damagePoints[Random.Range(0, damagePoints.Count)];
		GameObject effect = Instantiate(effectPrefab, point.position, point.rotation);
		effect.transform.parent = point;
	}

	public float shockbackDuration = 1f;

	/// <summary>
	/// An attack parried by this part: the attacker is stunned and thrown back (shockback).
	/// </summary>
	public void ShockbackReceived(Entity attacker)
	{
		ShockbackStatusEffectData shockback = ShockbackStatusEffectData.NewObject();
		shockback._lifetime = shockbackDuration;
		attacker.damage.InflictStatusEffect(shockback);
	}

	public void PlayDroidEffect(DroidAbilityType type)
	{
		if (entity) DroidEffectsHandler.TriggerEffect(entity, type, transform);
	}

	protected virtual void OnTriggerEnter(Collider other)
	{
		if (entity) entity.damage.HandleDamageTriggerCollision(this, other, other.gameObject);
	}
}
