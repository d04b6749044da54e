using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A pooled description of one hit. ObjectPoolRecycle puts fields back to defaults before the
/// instance is handed out again.
/// </summary>
[Serializable]
public class DamageInfo : ReusableObjectBase<DamageInfo>
{
	// Data concerning the damage

	/// <summary>
	/// This damage instance's identifier. Just a unique identifier in the form of an integer. Can be used to perform damage calculations based on a DamageInfo, without using this DamageInfo
	/// object itself and thereby prevent calculations from being applied twice on the same object. For example, I can perform damage calculations before applying damage to an enemy's damage module and
	/// equip it with the id so the calculations don't get applied later on, if the DamageInfo is processed by this module again.
	/// </summary>
	public int _damageID;
	public Entity _damageOriginator; // Originating entity, merely informational and not guaranteed to be the entity that inflicts the damage. If this entity is null, then the _damageDealingEntity is to be used.
	public Entity _damageDealingEntity; // This entity actually dealt the damage.
	public GameObject _damageDealingObject;
	/// <summary>
	/// A set, so each damage type is counted at most once per hit.
	/// </summary>
	public HashSet<DamageTypes> _damageTypes = new HashSet<DamageTypes>();

	// Damage value and computation methods.
	public float _damageValue
	{
		get { return _damageValueIntern; }
		set
		{
			// A negative value adds its size to _damageInflicted, so setting -5 adds 5. Zero and
			// positive values never change _damageInflicted.
			if (value < 0f)
				_damageInflicted += -value;
			_damageValueIntern = value;
		}
	}
	public float _damageInflicted;
	public bool _bypassShields;
	public float _distributedDamageModifier;
	private float _damageValueIntern;

	[Serializable]
	public struct DamageScalarPerTag
	{
		public string _tag;
		public float _damageScalar;
	}
	[Serializable]
	public struct ExtraDamagePerTag
	{
		public string _tag;
		public int _extraDamageValue;
	}
	public List<ExtraDamagePerTag> _extraDamagePerTag = new List<ExtraDamagePerTag>();
	public List<IStatusEffectInstanceData> _statusEffects = new List<IStatusEffectInstanceData>();

	// Known side effects of damage
	public bool _dealKnockback;
	public Vector3 _knockbackForce;
	public ForceMode _knockbackType;
	public float _knockbackDuration;
	public float _releaseRotationLockDuration;
	public bool _directedDamage;							// Server authoritative. Clients are not permitted to flag to the server that a projectile is friendly fire.
	public Vector3 _pointOfDamage;							// Point of damage in world coordinates.
	public DamageCollider _colliderDamaged;					// Collider that was damaged. Might be null.
	public Vector3 _incomingDamageDirection;
	public bool _overflow;									// Whether the damage overflowed onto the health.
	public bool _killInstantly;
	public bool _popShields;
	public bool _popFrontShields;
	public bool _isChargedAttack;
	// Stun Settings
	public bool _stuns;
	public bool _weakens;
	public bool _releasesStun;
	public float _stunDuration;

	// Flag to say the DamageInfo has already gone through modifiers such as gunner weapons
	public bool _preProcessed;

	public bool _overrideFriendlyFire;                      // Flags whether or not any friendly fire checks are skipped.
	public bool _ignoreSecondaryGaugeCharge;                // Flags whether to credit secondary ability charge for this damage.

	// Self-ship damage effect parameters.
	public bool _triggersSelfDestruct;                      // Flags whether or not an entity will self-destruct.
	public float _selfDestructDuration;                     // Duration prior to the entity considering itself to have self-destructed.

	public float _shieldDamageModifier;   // Modifier of damage done to shields.
	public float _bodyDamageModifier;     // Modifier of damage done to body AFTER shield totally depleted.
	public float _bugDamageModifier;		// Modifier of damge done to summoned bug drones (Unused)

	/// <summary>
	/// _damageValue is set to zero through the setter, which adds nothing to _damageInflicted.
	/// _damageInflicted is then cleared separately.
	/// </summary>
	public override void ObjectPoolRecycle()
	{
		_damageID = 0;

		_damageOriginator = null;
		_damageDealingEntity = null;
		_damageDealingObject = null;

		_damageTypes.Clear();
		_damageValue = 0;
		_damageInflicted = 0;
		_extraDamagePerTag.Clear();
		_bypassShields = false;

		// Recycle any necessary IStatusEffectInstanceData.
		for (int curEffectIndex = 0; curEffectIndex < _statusEffects.Count; ++curEffectIndex)
		{
			IStatusEffectInstanceData effectData = _statusEffects[curEffectIndex];
			// Effect data marked processing has been taken by a status effect handler, which still
			// holds it, so only unclaimed data is recycled. The list is cleared either way.
			if (effectData == null || effectData.processing)
				continue;

			effectData.Recycle();
		}
		_statusEffects.Clear();

		_dealKnockback = false;
		_knockbackForce = Vector3.zero;
		_knockbackType = ForceMode.Acceleration;
		_knockbackDuration = 0.0f;
		_releaseRotationLockDuration = 0f;
		_directedDamage = false;
		_pointOfDamage = Vector3.zero;
		_colliderDamaged = null;
		_incomingDamageDirection = Vector3.zero;
		_killInstantly = false;
		_overflow = false;
		_popShields = false;
		_popFrontShields = false;
		_isChargedAttack = false;

		_stuns = false;
		_weakens = false;
		_releasesStun = false;
		_stunDuration = 0f;

		_preProcessed = false;

		_overrideFriendlyFire = false;
		_ignoreSecondaryGaugeCharge = false;

		_triggersSelfDestruct = false;
		_selfDestructDuration = 0f;
	}
}
