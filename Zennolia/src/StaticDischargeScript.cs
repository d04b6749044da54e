/*
 * Runs a static discharge effect on a pooled projectile, zapping nearby targets on a repeating
 * timer. On pool enable it builds a layer mask from the physics collision matrix, resets its
 * radius scaling and per-target cooldowns, and schedules CheckForContacts. Each check gathers
 * colliders in a sphere and sends each to OnContact. OnContact filters out self, sibling
 * projectiles and untagged targets, enforces a cooldown per target, deals damage, then spawns bolt
 * and impact effects and plays the sound.
 */
using System.Collections.Generic;
using CustomExtensions;
using UnityEngine;

public class StaticDischargeScript : ProjectileEffect
{
	public DirectDamage _damageData;

	public GameObject _dischargeBoltEffect;
	public GameObject _dischargeImpactEffect;

	public AudioClipReference _dischargeSound;

	public List<string> _tagsToHit = new List<string>();

	public float _minTimeBetweenDischargesOnTarget = 1f;
	public float _scaleChangeScalar = 1f;

	/// <summary>
	/// Maps a root's instance ID to the Time.time of its last discharge.
	/// </summary>
	Dictionary<int, float> _targetsHit = new Dictionary<int, float>();

	// On-sphere collision
	public float _contactRadius = 25f;
	public float _contactCheckRate = 0.25f;

	/// <summary>
	/// -1 means unscaled; ScaleRadius compounds onto the value once it is positive.
	/// </summary>
	float _radiusScalar = -1;
	int _contactMask;

	public override void OnPoolEnable( ProjectileScript parent)
	{
		base.OnPoolEnable(parent);

		SetupCollisionMask();
		_radiusScalar = -1f;
		
		_targetsHit.Clear();
		
		InvokeRepeating("CheckForContacts", 0f, _contactCheckRate);
	}

	public override void OnPoolDisable()
	{
		CancelInvoke();
	}
	
	public override void SetChargePercent(float chargePercent, float scaleModifier)
	{
		ScaleRadius(scaleModifier);
	}
	
	public override void SetOverheatPercent(float overheatPercent, float scaleModifier)
	{
		ScaleRadius(scaleModifier);
	}

	void ScaleRadius(float scaleModifier)
	{
		// Example: a scalar of 1 with modifier 1.5 gives 1.5; a later modifier of 2 compounds it
		// to 3, so a 25 radius becomes 75.
		float radiusScalar = 1f + (scaleModifier - 1f) * _scaleChangeScalar;
		_radiusScalar = _radiusScalar > 0 ? _radiusScalar * radiusScalar : radiusScalar;
		
	}

	void SetupCollisionMask()
	{
		var layer = gameObject.layer;
		var mask = 0;

		for (var i = 0; i < 32; i++)
		{
			// Bit i is set when this object's layer is allowed to collide with layer i.
			mask |= (Physics.GetIgnoreLayerCollision(layer, i) ? 0 : 1) << i;
		}
		
		_contactMask = mask;

	}

	void CheckForContacts()
	{
		var colliders = Physics.OverlapSphere(transform.position, _contactRadius * (_radiusScalar > 0 ? _radiusScalar : 1f), _contactMask);

		for (var i = 0; i < colliders.Length; i++)
		{
			OnContact(colliders[i]);
		}
		
	}

	void OnContact(Collider colliderHit)
	{
		var isDmgCollider = colliderHit.GetComponent<DamageCollider>();
		if (isDmgCollider && isDmgCollider.colliderEnabled == false)
            return; 

		
		GameObject rootObject = isDmgCollider ? isDmgCollider.rootParent : colliderHit
			.transform.GetRootParent()
			.gameObject;
		
		var takeDamage = rootObject.GetComponent<TakeDamage>();

		// Trying to hit self
		if (_parentProjectile._parent == rootObject)
			return;

		if (_parentProjectile.IsSiblingProjectile(rootObject.transform))
			return;

		bool canTagHit = false;
		for ( int i=0; i < _tagsToHit.Count; i++ )
		{
			if(rootObject.CheckTag(_tagsToHit[i]))
			{
				canTagHit = true;
			}
		}
		if(!canTagHit)
			return;

        // Roots tagged entity can be hit only through a DamageCollider.
        if (isDmgCollider == null && rootObject.CheckTag("entity"))
            return;

		int instanceId = rootObject.GetInstanceID();
		// Example: with a 1 s gap, a hit at 10.0 blocks contacts at 10.25 and allows one at 11.0.
		if (_targetsHit.ContainsKey(instanceId) && Time.time - _targetsHit[instanceId] < _minTimeBetweenDischargesOnTarget)
		{
			return;
		}
		if (!_targetsHit.ContainsKey(instanceId))
		{
			_targetsHit.Add(instanceId, 0f);
		}
		// The timestamp is recorded before damage, so a rejected hit still starts the cooldown.
		_targetsHit[instanceId] = Time.time;

		if (takeDamage != null)
		{
		    takeDamage.DealDamage((int)_damageData._damageValue, _damageData._overflow, transform.position, _parentProjectile._parent);
		}
		else if (isDmgCollider != null)
		{
		    DamageInfo damageInfo = _damageData.GenerateStubDamageInfo(transform.forward, transform.position, 1f, 1f);
            damageInfo._damageID = GetInstanceID();
            damageInfo._damageDealingObject = _parentProjectile._parent;
			damageInfo._damageDealingEntity = _parentProjectile._parent != null ? _parentProjectile._parent.GetComponent<Entity>() : null;

            // A rejected part hit skips the bolt, impact effect and sound.
            if (!isDmgCollider.DealDamage(damageInfo))
            {
                return;
            }
		}

		var impactPoint = isDmgCollider != null ? isDmgCollider.transform.position : colliderHit.transform.position;
		var from = transform.position;
		var rotation = transform.rotation;
		rotation.SetLookRotation(impactPoint - from, Vector3.up);
		var vfx = gameObject.InstantiatePooled(_dischargeBoltEffect, from, rotation);
		// The bolt's z scale is a tenth of the distance; a 30-unit reach gives 3.
		vfx.transform.localScale = new Vector3(vfx.transform.localScale.x, vfx.transform.localScale.y, (impactPoint - from).magnitude * 0.1f);
		gameObject.InstantiatePooled(_dischargeImpactEffect, impactPoint, rotation);

		AudioSourceManager.PlayClipAtPoint(_dischargeSound, transform.position);

	}
}
