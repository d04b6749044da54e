/*
 * Explosive fuel tank that can be grabbed, damaged and thrown. The first accepted hit starts a
 * buildup animation and a countdown coroutine, and that coroutine explodes the tank. Collisions
 * while not held can explode it at once or wear down its health. The explosion damages the
 * surroundings and credits the last object that triggered the tank.
 */
using System;
using System.Collections;
using UnityEngine;
using CustomExtensions;

public class FuelTankExplosive : InteractableObject, IDamageCollider, IGrabbableObject
{
	public float maxHealth;
	public float minInstantDeathVelocity;
	public float minImpactVelocity;
	public float maxImpactVelocity;
	public float minImpactDamage;
	public float maxImpactDamage;
	public AnimationCurve impactDamageCurve;
	public Animation animationRoot;
	public Transform objectCenter;
	public AnimationClip buildupAnimClip;
	public AnimationClip hitAnimClip;
	public Transform hitEffectPoint;
	public GameObject hitEffect;
	public GameObject explosionEffect;
	public AudioClipReference explosionSound;
	public AudioClipReference collisionSound;
	public AudioClipReference _countdownSound;
	public DamageExplosionBase explosionProperties;
	public float _delayTimeToExplode;
	/// <summary>
	/// Relative collision speed above which the collision sound plays.
	/// </summary>
	protected const float _minCollisionMagnitudeForSound = 2f;
	protected float _currentHealth;
	protected bool _grabbed;
	protected IGrabbingObject _grabber;
	/// <summary>
	/// Set on release so that the next Impact hit after a throw is ignored.
	/// </summary>
	protected bool _noImpactDamage;
	/// <summary>
	/// Recorded as the damage dealer of the explosion.
	/// </summary>
	protected GameObject _triggeringObject;
	protected bool _activated;
	protected GameObject _activeHitEffect;
	/// <summary>
	/// -1 means no countdown sound is playing.
	/// </summary>
	protected int _countdownClipID = -1;

	public bool isHeld => _grabbed;

	public bool isGrabbable => !isHeld;

	public bool isGrabPending { get; set; }

	public event Action<IGrabbingObject> OnGrabbed;

	public event Action<IGrabbingObject> OnReleased;

	public void Awake()
	{
		_currentHealth = maxHealth;
		// Must run before any explosion so explosionProperties holds its synchronized values.
		explosionProperties.SynchronizeValues(_lookupKey);
	}

	public void GrabObject(IGrabbingObject grabber)
	{
		_grabbed = true;
		_grabber = grabber;
		GetComponent<Rigidbody>().isKinematic = false;
		_triggeringObject = _grabber.rootObject;
	}

	public void ReleaseObject()
	{
		if (_grabbed)
		{
			if (_grabber != null && _grabber.rootObject.IsValid())
			{
				_triggeringObject = _grabber.rootObject;
				// Stops the released tank from colliding with the object that held it; the
				// grabber's first child collider is used.
				Physics.IgnoreCollision(GetComponent<Collider>(), _grabber.rootObject.GetComponentInChildren<Collider>());
			}
			_noImpactDamage = true;
			_grabbed = false;
			_grabber = null;
		}
	}

	public bool IsGrabbedBy(GameObject grabbingObject)
	{
		if (_grabber != null)
		{
			return _grabber.rootObject == grabbingObject;
		}
		return false;
	}

	public bool DealDamage(DamageInfo damage, bool recycleIfInvalid)
	{
		// Accepts positive damage while health remains, unless it is an Impact hit arriving after
		// a release. Any rejected damage clears the release flag, so only the first hit after a
		// throw is skipped.
		if (_currentHealth > 0f && damage._damageValue > 0f && (!_noImpactDamage || !damage._damageTypes.Contains(DamageTypes.Impact)))
		{
			// Only the first accepted hit starts the countdown. Dropping to zero health here does
			// not explode the tank; the countdown does.
			if (!_activated)
			{
				Activate(damage);
				_activated = true;
			}
			_triggeringObject = damage._damageDealingObject;
			// Bonus damage for each tag the tank carries is added to the value before it is
			// subtracted.
			for (int i = 0; i < damage._extraDamagePerTag.Count; i++)
			{
				if (CYTagsManager.CheckTag(base.gameObject, damage._extraDamagePerTag[i]._tag))
				{
					damage._damageValue += damage._extraDamagePerTag[i]._extraDamageValue;
				}
			}
			_currentHealth -= damage._damageValue;
			LayerHitAnim();
		}
		else
		{
			_noImpactDamage = false;
		}
		// Knockback is applied only to a non-kinematic body, and it is applied even when the
		// damage itself was rejected.
		if (GetComponent<Rigidbody>() && !GetComponent<Rigidbody>().isKinematic)
		{
			foreach (IStatusEffectInstanceData statusEffect in damage._statusEffects)
			{
				if (statusEffect is KnockbackStatusEffectData)
				{
					bool weaken = false;
					bool triggerDir = false;
					GameObject triggeringObject = null;
					// A Stun effect in the same damage marks the push as weakening and
					// directional, with the dealing object as its source.
					for (int j = 0; j < damage._statusEffects.Count; j++)
					{
						if (damage._statusEffects[j]._type == StatusEffects.Stun && damage._statusEffects[j] is StunStatusEffectData stunStatusEffectData)
						{
							weaken = stunStatusEffectData._weakens;
							triggerDir = true;
							triggeringObject = damage._damageDealingObject;
						}
					}
					ApplyForceOverTime applyForceOverTime = base.gameObject.EnsureComponent<ApplyForceOverTime>();
					KnockbackStatusEffectData knockbackStatusEffectData = statusEffect as KnockbackStatusEffectData;
					applyForceOverTime.ApplyForce(knockbackStatusEffectData._knockbackForce, damage._pointOfDamage, ForceMode.Force, knockbackStatusEffectData._lifetime, weaken, triggerDir, triggeringObject);
				}
			}
		}
		// The damage info is recycled here, so callers must not use it afterwards.
		damage.Recycle();
		return true;
	}

	private void Activate(DamageInfo initialDamage)
	{
		// Directed damage places the hit effect at the damage point, facing away from the tank's
		// center; otherwise the fixed hit point and forward are used.
		Vector3 position = (initialDamage._directedDamage ? initialDamage._pointOfDamage : hitEffectPoint.position);
		Vector3 facing = (initialDamage._directedDamage ? (position - objectCenter.transform.position).normalized : base.transform.forward);
		_activeHitEffect = UnityEngine.Object.Instantiate(hitEffect, position, Quaternion.LookRotation(facing));
		_activeHitEffect.transform.parent = hitEffectPoint;
		animationRoot.Play(AnimationUtilities.GetCachedName(buildupAnimClip));
		StartCoroutine(ExplosionCountdown());
	}

	private void LayerHitAnim()
	{
		animationRoot.Blend(AnimationUtilities.GetCachedName(hitAnimClip), 1f, hitAnimClip.length * 0.1f);
		// The buildup animation tracks the health already lost: 30 of 100 health left sets it to
		// 0.7.
		animationRoot[AnimationUtilities.GetCachedName(buildupAnimClip)].normalizedTime = 1f - Mathf.Clamp01(_currentHealth / maxHealth);
	}

	private IEnumerator ExplosionCountdown()
	{
		_countdownClipID = AudioSourceManager.PlayClipAtPoint(_countdownSound, base.transform.position);
		yield return new WaitForSeconds(_delayTimeToExplode);
		// Skips the explosion if the object was deactivated during the wait.
		if (base.gameObject.activeSelf)
		{
			EXPLODE();
		}
	}

	public void ForceExplode()
	{
		// Zeroing health makes CanReceiveDamage and canBeDamaged report false.
		_currentHealth = 0f;
		EXPLODE();
	}

	protected virtual void EXPLODE()
	{
		if (_countdownClipID != -1)
		{
			AudioSourceManager.HaltClip(_countdownClipID);
		}
		UnityEngine.Object.Instantiate(explosionEffect, base.transform.position, base.transform.rotation);
		AudioSourceManager.PlayClipAtPoint(explosionSound, base.transform.position);
		explosionProperties._damageSource = base.gameObject;
		explosionProperties._damageDealer = _triggeringObject;
		explosionProperties.GenerateExplosion(base.transform.position);
		// Returns the tank to the pool after the explosion has been generated.
		base.gameObject.DestroyPooled(base.gameObject);
	}

	public bool CanReceiveDamage(Vector3 damageDirection)
	{
		return _currentHealth > 0f;
	}

	public GameObject rootParent
	{
		get
		{
			// Unity's overloaded comparison returns null once the component has been destroyed.
			if (this != null)
			{
				return base.gameObject;
			}
			return null;
		}
	}

	public void OnCollisionEnter(Collision collisionInfo)
	{
		float impactSpeed = collisionInfo.relativeVelocity.magnitude;
		if (impactSpeed > _minCollisionMagnitudeForSound)
		{
			AudioSourceManager.PlayClipAtPoint(collisionSound, base.transform.position);
		}
		if (!isHeld)
		{
			// A hit at or above the instant death speed explodes the tank even at full health.
			if (impactSpeed >= minInstantDeathVelocity)
			{
				ForceExplode();
			}
			else if (_currentHealth < maxHealth && maxImpactDamage > 0f && impactSpeed >= minImpactVelocity)
			{
				float impactDamage = Mathf.Lerp(minImpactDamage, maxImpactDamage, impactDamageCurve.Evaluate(Mathf.Clamp01(impactSpeed / maxImpactVelocity)));
				_currentHealth -= impactDamage;
				if (_currentHealth <= 0f)
				{
					EXPLODE();
				}
			}
		}
	}

	public GameObject rootObject => this ? base.gameObject : null;

	public Vector3 position
	{
		get
		{
			if (!this)
			{
				return Vector3.zero;
			}
			return objectCenter.position;
		}
		set
		{
			if (this)
			{
				base.transform.position = value;
			}
		}
	}

	public bool fixedOrientation => false;

	public Vector3 grabPoint => Vector3.zero;

	public Vector3 orientationForward => Vector3.zero;

	public float rotationScalar => 1f;

	public float approachScalar => 1f;

	public void SetGrabbable(bool grabbable)
	{
	}

	public bool canBeDamaged => _currentHealth > 0f;
}
