/*
 * Turns a trigger volume into a melee hit that shares its victims with sibling planes.
 * OnTriggerEnter resolves each touching collider to a target (a damage-collider entity or the
 * collider's root) and queues it in _frameColliders. LateUpdate waits out the minimum lifetime,
 * then checks line of sight from the parent. For each queued target it either parries a parryable
 * collider or applies knockback, impact effects and damage. A target hit by this plane or any
 * sibling goes into _punchedTargets and is skipped afterwards until ResetPunchedList. The parent
 * must be set through Initialize or SetParent before contacts arrive, since trigger handling reads
 * it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CustomExtensions;
using UnityEngine;

public class PunchPlaneProperties : MonoBehaviour
{
	public bool _punchKnockback = true;
	public float _punchEnemyKnockbackAmount = 60f;
	public float _punchAsteroidKnockbackAmount = 40f;
	/// <summary>
	/// The asteroid knockback formula reads this base mass and dampener; only the dampener's
	/// fraction of mass above the base adds to the effective mass.
	/// </summary>
	public float _asteroidBaseMass = 5f;
	public float _asteroidMassDampener = 0.125f;
	public float _asteroidSoundWaveRadius = 15f;
	/// <summary>
	/// Enemy counterpart of the asteroid mass pair, used for intelligentObject targets.
	/// </summary>
	public float _enemyBaseMass = 25f;
	public float _enemyMassDampener = 0.4f;
	public bool _punchDamageEnemies = true;
	public bool _punchDamageAsteroids = true;
	/// <summary>
	/// Awake copies this into the junk amount every time, and into the asteroid amount when
	/// asteroid damage is on, overwriting their inspector values.
	/// </summary>
	public int _punchDamageEnemiesAmount = 60;
	public float _enemySoundWaveRadius = 15f;
	public bool _overflow = true;
	public int _punchDamageAsteroidsAmount = 100;
	public int _punchDamageJunkAmount = 100;

	public bool _punchStun = true;
	public float _punchLife = 0.15f;
	/// <summary>
	/// Targets already hit by this plane. Sibling planes also read this set through
	/// ObjectAlreadyPunched, so one target is hit once per sibling group.
	/// </summary>
	public HashSet<GameObject> _punchedTargets = new HashSet<GameObject>();
	/// <summary>
	/// Anything here counts as already punched and is never queued or hit.
	/// </summary>
	public HashSet<GameObject> _ignoredTargets = new HashSet<GameObject>();
	public string[] _tagsToIgnore = new string[]
	{
		"bullet",
		"bomb",
		"punchplane",
		"spore"
	};
	/// <summary>
	/// Layers that block the line-of-sight test run from the parent to each target in LateUpdate.
	/// </summary>
	public LayerMaskManager.Masks blockingMask = LayerMaskManager.Masks.BlocksDamage;

	public bool isCharged;
	public DamageTypes[] _damageTypes;
	/// <summary>
	/// Set form of _damageTypes, built in Awake, that DamageCollider.CanTakeDamage checks in
	/// OnTriggerEnter.
	/// </summary>
	private HashSet<DamageTypes> _internalDamageTypes = new HashSet<DamageTypes>();
	public DirectDamage _damageData;
	public GameObject _hitRockParticles;
	public GameObject _punchEffect;
	public bool _enableCameraShake;
	public float _impactCameraShakeIntensity = 1f;
	public float _impactCameraShakeDuration = 0.5f;
	/// <summary>
	/// LateUpdate processes no hits until _currentLifetime reaches this; queued colliders
	/// accumulate meanwhile.
	/// </summary>
	public float _minLifetimePunchDelay = 0.0f;
	private float _currentLifetime = 0.0f;

	/// <summary>
	/// Per target, the colliders that touched it since the last LateUpdate. Sibling planes check
	/// this so one collider is queued by only one plane.
	/// </summary>
	public Dictionary<GameObject, ReusableContainer<List<Collider>, Collider>> _frameColliders = new Dictionary<GameObject, ReusableContainer<List<Collider>, Collider>>();
	public PunchPlaneProperties[] _siblingPunchPlanes;

	public bool _isUltimateAttack = false;

	//Audio
	public AudioClipReference _impactSound;
	public AudioClipReference _criticalHitSound;

	bool _dead = false;
	GameObject _parent = null;
	[HideInInspector]
	public bool damageDealt = false;
	bool _sameDamageToAll = false;

	private const float _kCriticalHitDamageScalar = 2f;
	//Percentage chance for critical hit
	private const float _criticalHitChance = 0;

	public bool _attackSuspended;

	void Awake()
	{
		if(_punchDamageAsteroids)
		{
			_punchDamageAsteroidsAmount = _punchDamageEnemiesAmount;
		}
		_punchDamageJunkAmount = _punchDamageEnemiesAmount;

		foreach(DamageTypes dtType in _damageTypes)
		{
			_internalDamageTypes.Add(dtType);
		}
	}
	
	/// <summary>
	/// Copies stat-table values into the damage data. An ultimate attack is also marked charged,
	/// pops front shields, and has its damage multiplied by the parent's
	/// PrimaryChargeDamageModifier.
	/// </summary>
	public void Initialize(Entity parent)
	{
		_parent = parent.gameObject;
		this._damageData.SynchronizeValues(parent.statTable);
		if( _isUltimateAttack )
		{
			_damageData.SetChargedMeleeKnockback(parent.statTable);

			_damageData._popFrontShields = true;
			_damageData._isChargedAttack = true;
		    _damageData._damageValue *= parent.statTable.GetFloat(EntityStatKeys.PrimaryChargeDamageModifier);
		}
	}

	public void SetParent(GameObject newParent)
	{
		_parent = newParent;
	}	

	void DestroyPunchPlane()
	{
		gameObject.DestroyPooled(gameObject);
	}

	private void OnTriggerEnter( Collider objTrigger ) 
	{
		// Ignore already present objects
		var po = _parent.GetComponent<Entity>();
		// Bails out for targets already punched by any sibling, a dead plane, a held or
		// grab-pending parent, or a suspended attack.
		if( ObjectAlreadyPunched(objTrigger) || _dead || po.isHeld || po.isGrabPending || _attackSuspended)
			return;

		// Apply Knockback	
		GameObject obj = null;
		// A collider whose DamageCollider links through socket and body module to an entity is
		// attributed to that entity's GameObject, not to its transform root.
		if(objTrigger.GetComponent<DamageCollider>() && objTrigger.GetComponent<DamageCollider>().socket != null && objTrigger.GetComponent<DamageCollider>().socket.bodyModule != null && objTrigger.GetComponent<DamageCollider>().socket.bodyModule.entity != null)
		{
			var dmgCollider = objTrigger.GetComponent<DamageCollider>();
			// The hit part rejects these damage types, so nothing is queued for it.
			if(!dmgCollider.CanTakeDamage(_internalDamageTypes))
				return;

			obj = objTrigger.GetComponent<DamageCollider>().socket.bodyModule.entity.gameObject;
		}
		else
		{
			obj = objTrigger.transform.GetRootParent().gameObject;
		}




		if(!IsObjectPunchable(obj))
			return;

		if(ObjectInfoManager.LogInfo)
			ObjectInfoManager.Instance.AddInfoItem(obj, new ObjectInfoItem(
				$"Hit by {_parent.name} - F:{Time.frameCount}", 3f
			));
		// Only queues the hit; knockback and damage wait for LateUpdate, so all colliders touched
		// in the same window are handled together.
		AddFrameCollider(obj, objTrigger);		
	}

	private void AddFrameCollider(GameObject target, Collider frameCollider)
	{
		// If any sibling already queued this exact collider for this target, it is not queued
		// again here.
		foreach (var siblingPunchPlaneProp in _siblingPunchPlanes)
		{
			if (siblingPunchPlaneProp._frameColliders.ContainsKey(target) &&
			    siblingPunchPlaneProp._frameColliders[target].Contains(frameCollider))
			{
				return;
			}
		}

		if (!_frameColliders.ContainsKey(target))
		{
			// Containers come from a pool and are returned through Recycle in LateUpdate or
			// ResetPunchedList.
			_frameColliders.Add(target, ReusablePrioritizedObjectBase<ReusableContainer<List<Collider>, Collider>>.NewObject());
		}
		_frameColliders[target].Add(frameCollider);
	}

	void LateUpdate()
	{
		_currentLifetime += Time.deltaTime;
		if (_currentLifetime < _minLifetimePunchDelay)
			return;

		//Loop through objects touched by the punch plane.
		bool playCameraShake = false;
		var iter = _frameColliders.GetEnumerator();
		while (iter.MoveNext())
		{
			var target = iter.Current.Key;
			//Skip invalid targets and targets that were already punched
			if(!target.IsValid() || ObjectAlreadyPunched(target))
				continue;

			var isEnemy = (target.GetComponent<Entity>()) ? true : false;

			// Line of sight starts at the parent when there is one, otherwise at the plane itself.
			Vector3 sourcePoint = _parent != null ? _parent.transform.position : transform.position;

			LoSObjectsCollection.IntersectionInfo targetHit = LOSHelper.GetDistanceToTarget(sourcePoint, target, target.transform.position - sourcePoint, blockingMask.GetMask(), null);
			// With no closest collider reported, the target gets nothing this frame; its container
			// is recycled and the loop moves on.
			if(targetHit.closestCollider == null)
			{
				iter.Current.Value.Recycle();
				continue;
			}
			else if (isEnemy && targetHit.closestCollider.GetComponent<DamageCollider>() != null && targetHit.closestCollider.GetComponent<DamageCollider>().CanParry && _parent != null)
			{
				// Apply shockback if it is parryable
				var parent = _parent.GetComponent<Entity>();
				if (parent)
				{
					targetHit.closestCollider.GetComponent<DamageCollider>().ShockbackReceived(parent);
					// Pushes the attacker back away from the parrying collider at 5 units per
					// second of velocity change, and marks the target punched so it is not hit
					// afterward.
					parent.mobility.ApplyForce((sourcePoint - targetHit.closestCollider.transform.position).normalized * 5f, Vector3.zero, ForceMode.VelocityChange, 0.5f);
					_punchedTargets.Add(target);
					targetHit.closestCollider.GetComponent<DamageCollider>().PlayDroidEffect(DroidAbilityType.DeflectProjectile);
					
					PopupNumbersManager.Instance.CreateParryPopupText(parent.body.transform.position);
				}
			} 
			else if (ImpactTarget(targetHit.closestCollider, target, targetHit.intersectionPoint))
			{
				// Only a hit whose damage step returned true can trigger camera shake.
				playCameraShake = true;
			}


			//remove the collider from the array to prevent repunching
			iter.Current.Value.Recycle();
		}

		// Shake needs a successful hit this frame and no earlier damageDealt on this plane or any
		// sibling.
		if (!FirstDamageDealt() && playCameraShake)
		{
			if (_enableCameraShake)
			{
				damageDealt = true;
				CameraShakeEvent myCamerShakeEvent = CameraShakeEvent.NewCameraShakeEvent();
				myCamerShakeEvent.shakeDuration = _impactCameraShakeDuration;
				myCamerShakeEvent.startingShakeIntensity = _impactCameraShakeIntensity;
				DynamicCameraFocuser.AddCameraShakeEvent(myCamerShakeEvent);
			}
		}

		if (_frameColliders.Count > 0)
		{
			// Every container was recycled in the loop, so clearing only drops the dictionary
			// keys.
			_frameColliders.Clear();
		}
		
	}

	private bool FirstDamageDealt()
	{
		if (damageDealt) return true;
		foreach (var prop in _siblingPunchPlanes)
		{
			if (prop.damageDealt) return true;
		}

		return false;
	}
	

	/// <summary>
	/// Knockback and impact effects run whether or not damage lands; the result reflects the damage
	/// step alone.
	/// </summary>
	bool ImpactTarget(Collider targetCollider, GameObject targetObj, Vector3 damagePoint)
	{
		TryApplyKnockback(targetCollider, targetObj);
		ApplyImpactEffects(targetCollider, targetObj);
		return TryDealDamage(targetCollider, targetObj, damagePoint);
	}

	//check to see if the punch plane can deal damage to the target.
	bool IsObjectPunchable(GameObject target)
	{
		// Ignore punching the parent, or when there is no parent.
		if( target == _parent || _parent == null)
			return false;

		// Ignore triggerOnly items unless this is an ultimate attack.
		if(target.CheckTag("triggerOnly") && !_isUltimateAttack)
			return false;

		// Ignore targets with an ignored tag
		foreach( var tag in _tagsToIgnore )
			if(target.CheckTag(tag))
				return false;

		return true;
	}

	//apply knockback to the target
	void TryApplyKnockback(Collider targetCollider, GameObject target)
	{
		// Falls back to GetDeferredRigidbody when the target root has no Rigidbody of its own;
		// with neither, no knockback is applied.
		Rigidbody rb = target.GetComponent<Rigidbody>() != null ? target.GetComponent<Rigidbody>() : target.transform.GetDeferredRigidbody();


		if (_punchKnockback && rb != null)
		{
			if (!_punchedTargets.Contains(target))
			{
				_punchedTargets.Add(target);
			}

			if (target.CheckTag("dumbObject"))
			{
				// Example: asteroid mass 13 with base 5 and dampener 0.125 gives an offset of 1,
				// an effective mass of 6, and a force of 40 * 5 / 6 ≈ 33.3.
				float objectMassOffset = (rb.mass - _asteroidBaseMass) * _asteroidMassDampener;
				float effectiveMass = _asteroidBaseMass + objectMassOffset;
				float finalKnockbackForce = _punchAsteroidKnockbackAmount * _asteroidBaseMass / effectiveMass;

				var entity = target.GetComponent<Entity>();
				// Knockback is pushed only onto targets without an Entity component.
				if (!entity)
					StartCoroutine(AcceleratePunch(rb.gameObject, transform.forward, finalKnockbackForce, 0.1f, ForceMode.VelocityChange));
			}
			else if (target.CheckTag("intelligentObject"))
			{
				// Example: enemy mass 50 with base 25 and dampener 0.4 gives an offset of 10, an
				// effective mass of 35, and a force of 60 * 25 / 35 ≈ 42.9.
				float objectMassOffset = (rb.mass - _enemyBaseMass) * _enemyMassDampener;
				float effectiveMass = _enemyBaseMass + objectMassOffset;
				float finalKnockbackForce = _punchEnemyKnockbackAmount * _enemyBaseMass / effectiveMass;

				var entity = target.GetComponent<Entity>();
				if (!entity)
					StartCoroutine(AcceleratePunch(rb.gameObject, transform.forward, finalKnockbackForce, 0.1f, ForceMode.VelocityChange));
			}
			else if (target.CheckTag("missile"))
			{
				// Missiles get no force; they receive OnMissilePunched, and a missing receiver is
				// tolerated.
				target.SendMessage("OnMissilePunched", SendMessageOptions.DontRequireReceiver);
			}
		}
	}
	
	/// <summary>
	/// Picks the asteroid or enemy mass parameters by tag; an untagged target returns the force
	/// unchanged.
	/// </summary>
	public float GetDampenedAccelerationForce(GameObject target, float force) 
	{
		float finalForce = force;
		if (target.CheckTag("dumbObject"))
		{
			finalForce = PhysicsHelper.GetDampenedAccelerationForce(target, force, _asteroidBaseMass, _asteroidMassDampener);
		}
		else if (target.CheckTag("intelligentObject"))
		{
			finalForce = PhysicsHelper.GetDampenedAccelerationForce(target, force, _enemyBaseMass, _enemyMassDampener);
		}
		return finalForce;
	}
	
	//deal damage to the target.
	bool TryDealDamage(Collider targetCollider, GameObject target, Vector3 damagePoint)
	{
		if (!_punchedTargets.Contains(target))
		{
			_punchedTargets.Add(target);
		}

		TakeDamage targetTD = target.GetComponent<TakeDamage>();
		// A root TakeDamage component takes priority over any part-level receiver. It receives the
		// damage value truncated to an int.
		if (targetTD != null)
		{
			targetTD.DealDamage((int)_damageData._damageValue, _overflow, transform.position, _parent, _punchStun);
			return true;
		}

		IDamageCollider targetPartReceiver = targetCollider.GetInterfaceComponent(typeof(IDamageCollider)) as IDamageCollider;
		if (targetPartReceiver != null)
		{
			// The direction runs horizontally from the parent to the hit point. Example: parent at
			// (0,5,0), target y of 2 and hit point (3,2,4) give (3,0,4), normalized to
			// (0.6,0,0.8).
			var forwardDir = new Vector3(_parent.transform.position.x, target.transform.position.y, _parent.transform.position.z);
			var dir = (damagePoint - forwardDir);
			dir.y = 0;

			// The melee event is sent before damage, so listeners see it even when the receiver
			// then rejects the hit.
			GameplayEventManager.SendGameplayEvent(ReusableObjectBase<MeleeAttackEvent>.NewObject().Init(this, _parent, gameObject.GetInstanceID(), targetPartReceiver));

			return targetPartReceiver.DealDamage(GenerateDamageInfo(dir.normalized, damagePoint));
		}

		return false;
	}

	DamageInfo GenerateDamageInfo(Vector3 damageDirection, Vector3 damagePoint)
	{
		DamageInfo info = _damageData.GenerateStubDamageInfo(damageDirection, damagePoint, 1, 1);
		// The plane's instance ID serves as the damage ID, so every hit from this plane shares it.
		info._damageID = gameObject.GetInstanceID();

		Socket punchingSocket = GetComponent<Socket>();
		// A Socket on the plane credits its body module's entity as the dealer; otherwise the
		// parent is credited.
		if (punchingSocket)
		{
			info._damageDealingObject = punchingSocket.bodyModule.entity.gameObject;
			info._damageDealingEntity = punchingSocket.bodyModule.entity;
		}
		else
		{
			info._damageDealingObject = _parent;

			if(_parent != null)
				info._damageDealingEntity = _parent.GetComponent<Entity>();
			else
				CyLog.LogWarning("Punch plane has no parented damage dealer.");

		}
		
		
		
		// Appends every configured damage type to whatever the stub info already holds.
		for (int i = 0; i < _damageTypes.Length; i++)
		{
			info._damageTypes.Add(_damageTypes[i]);
		}

		return info;
	}

	void ApplyImpactEffects(Collider targetCollider, GameObject target)
	{
		Vector3 hitPosition = GetPointOfImpact(target);

		if (target.CheckTag("asteroid") || target.layer == LayerMask.NameToLayer("Obstacles"))
		{
			// Asteroids and anything on the Obstacles layer emit the asteroid-radius sound event;
			// intelligentObject targets use the enemy radius.
			SoundEventManagerScript.CreateSoundEvent(hitPosition, _parent, _asteroidSoundWaveRadius, false);
		}
		else if (target.CheckTag("intelligentObject"))
		{
			SoundEventManagerScript.CreateSoundEvent(hitPosition, _parent, _enemySoundWaveRadius, false);
		}

		Quaternion rotation = transform.rotation;
		// Turns the particles half a turn about the plane's up axis so they face back against its
		// forward.
		rotation *= Quaternion.AngleAxis(180, Vector3.up);

		if (_hitRockParticles != null)
		{
			gameObject.InstantiatePooled(_hitRockParticles, hitPosition, rotation);
		}
	}

	void PlayCriticalHitEffects()
	{
		AudioSourceManager.PlayClipAtPoint(_criticalHitSound, transform.position);
	}

	//get the point of where the cobra punch was
	Vector3 GetPointOfImpact(GameObject target)
	{
		// The default impact point is the plane's own position. Only hits closer than the target
		// root's distance can replace it.
		float maxDistance = (target.transform.position - transform.position).magnitude;
		float closestHit = maxDistance;
		Vector3 pointOfImpact = transform.position;

		var colliders = ReusablePrioritizedObjectBase<ReusableContainer<List<Collider>, Collider>>.NewObject();
		target.GetComponentsInAllChildren(colliders.container);

		for (int i = 0; i < colliders.Count; i++)
		{
			Collider targetCollider = colliders.container[i];

			// Colliders on a different layer than the target root are ignored.
			if (targetCollider.gameObject.layer != target.layer)
				continue;

			Vector3 pointDirection = targetCollider.transform.position - transform.position;
			RaycastHit[] hits;
			if (pointDirection.magnitude <= maxDistance)
			{
				Ray ray = new Ray
				{
					origin = transform.position,
					direction = pointDirection.normalized
				};
				// Rays hit only the target's layer; a hit counts only if it is the collider being
				// aimed at, and the closest such hit wins.
				hits = Physics.RaycastAll(ray, maxDistance, 1 << target.layer);
				if (hits != null && hits.Length > 0)
				{
					foreach (var hitResult in hits)
					{
						if (hitResult.collider == targetCollider)
						{
							float distanceToHit = (hitResult.point - transform.position).magnitude;
							if (distanceToHit < closestHit)
							{
								pointOfImpact = hitResult.point;
								closestHit = distanceToHit;
							}
						}
					}
				}
			}
		}
		colliders.Recycle();


		return pointOfImpact;
	}
	
	bool ObjectAlreadyPunched(Collider objTrigger)
	{
		// Colliders are compared by their transform root, matching how targets are stored.
		return ObjectAlreadyPunched(objTrigger.transform.GetRootParent().gameObject);
	}

	bool ObjectAlreadyPunched(GameObject objTarget)
	{
		if (_ignoredTargets.Contains(objTarget))
		{
			return true;
		}
		if (_punchedTargets.Contains(objTarget))
		{
			return true;
		}

		foreach (var prop in _siblingPunchPlanes)
		{
			if (prop._punchedTargets.Contains(objTarget))
			{
				return true;
			}
		}
		return false;
	}

	IEnumerator AcceleratePunch(GameObject target, Vector3 direction, float totalForce, float duration, ForceMode forceMode)
	{
		// Example: a force of 33.3 over 0.1 s is applied at 333 per second. At 0.03 s frames the
		// bursts are 10, 10, 10, and a final 3.3 once the running total passes 33.3.
		float accelerationForce = totalForce / duration;
		float counter = duration;
		float accumulatedForce = 0f;
		while(counter >= 0){
			yield return null;

			// Stops pushing once the target is gone, loses its Rigidbody, or turns kinematic.
			if (target == null || target.GetComponent<Rigidbody>() == null || target.GetComponent<Rigidbody>().isKinematic)
			{
				break;
			}
			accumulatedForce += accelerationForce * Time.deltaTime;
			if(accumulatedForce <= totalForce){
				target.GetComponent<Rigidbody>().AddForce(direction * accelerationForce * Time.deltaTime, forceMode);
			} else {
				// Trims the frame's push by the amount the running total overshot.
				target.GetComponent<Rigidbody>().AddForce(direction * (accelerationForce * Time.deltaTime - (accumulatedForce - totalForce)), forceMode);
			}
			counter -= Time.deltaTime;
		}
		yield break;
	}

	/// <summary>
	/// Clears hits and queued colliders and resets damageDealt so the plane can punch the same
	/// targets again; containers are recycled before the dictionary is cleared.
	/// </summary>
	public void ResetPunchedList()
	{
		damageDealt = false;
		if (_punchedTargets.Count > 0)
		{
			_punchedTargets.Clear();
		}
		var iter = _frameColliders.GetEnumerator();
		while(iter.MoveNext())
		{
			iter.Current.Value.Recycle();
		}
		if (_frameColliders.Count > 0)
		{
			_frameColliders.Clear();
		}
	}
}
