/*
 * Pooled per-hit knockback state: a force vector, an optional lifetime over which to spread it,
 * and tag-based bonuses. The handler calls ModifyImpactPerTag once on arrival and
 * UpdateKnockbackForce every update. It reads _frameForce for timed instances and _knockbackForce
 * for instant ones, and ObjectPoolRecycle restores the defaults before reuse.
 */
using System.Collections.Generic;
using UnityEngine;

public class KnockbackStatusEffectData : ReusableObjectBase<KnockbackStatusEffectData>, IStatusEffectInstanceData
{

	/// <summary>
	/// Measured in the same units as timeSinceLast; zero or less marks an instant push.
	/// </summary>
	public float _lifetime;
	public float _timeAlive;

	public Vector3 _knockbackForce;
	public Vector3 _frameForce;

	public float _inflictChance = 1.0f;

	public List<StatusEffectImpactPerTag> _statusEffectImpactsPerTag = new List<StatusEffectImpactPerTag>();

	public StatusEffects _type { get { return StatusEffects.Knockback; } }

	public float InflictChance { get { return _inflictChance; } set { _inflictChance = value; } }

	public bool processing { get; set; }


	public void ModifyImpactPerTag(Entity afflictedEntity)
	{
		float addedImpact = 0.0f;

		for (int i = 0; i < _statusEffectImpactsPerTag.Count; i++)
		{
			if (CYTagsManager.CheckTag(afflictedEntity.gameObject, _statusEffectImpactsPerTag[i]._tag))
			{
				addedImpact += _statusEffectImpactsPerTag[i]._addedImpactValue;
			}
		}

		// Only a positive total changes the force, and a zero vector stays zero because its
		// normalized form is zero. Example: magnitude 5 with matching bonuses 1.5 and 0.5 becomes
		// magnitude 7 in the same direction.
		if (addedImpact > 0)
		{
			float impactMagnitude = _knockbackForce.magnitude + addedImpact;
			_knockbackForce = _knockbackForce.normalized * impactMagnitude;
		}
	}

	public bool UpdateKnockbackForce(float timeSinceLast, StatusEffectProperties effectProperties)
	{


		if (_lifetime > 0)
		{
			float remainingLifetime = GetRemainingLifetime();
			// The last step is cut to the remaining lifetime so the slices add up to the whole
			// force: a lifetime of 0.5 with steps of 0.2 covers 0.2, 0.2 and then 0.1.
			if (timeSinceLast < remainingLifetime)
			{
				_timeAlive += timeSinceLast;
			}
			else
			{
				timeSinceLast = remainingLifetime;
				_timeAlive = _lifetime;
			}
		}
		else
		{
			_timeAlive += timeSinceLast;
		}

		if (_lifetime > 0)
		{
			// Each slice is the force's share for the elapsed time: force (0,0,10), lifetime 0.5
			// and a step of 0.1 give (0,0,2).
			_frameForce = (_knockbackForce / _lifetime) * timeSinceLast;
		}

		// Returns true once the lifetime is reached, so an instant instance returns true on its
		// first update.
		if (_timeAlive >= _lifetime)
		{
			return true;
		}

		return false;
	}
		
	public float GetRemainingLifetime()
	{
		return _lifetime - _timeAlive;
	}

	public void ResetStartTime()
	{
		_timeAlive = 0;
	}

	public void ResetLifetime()
	{
		_lifetime = 0;
	}

	/// <summary>
	/// Knockback does not merge instances; the incoming one is only returned to the pool.
	/// </summary>
	public void IncorporateAddedEffectInstance(IStatusEffectInstanceData newEffect)
	{
		newEffect.Recycle ();
	}

    public override void ObjectPoolRecycle()
    {
        _lifetime = 0;
        _timeAlive = 0;
        _knockbackForce = Vector3.zero;
        _inflictChance = 1;
        processing = false;
        _statusEffectImpactsPerTag.Clear();
    }
}
