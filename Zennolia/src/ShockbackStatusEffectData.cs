/*
 * Pooled per-hit shockback state timed against the game clock. The start time is set by
 * ResetStartTime, which ObjectPoolInit calls, and expiry compares the elapsed Time.time against
 * _lifetime. Tag bonuses lengthen the lifetime rather than adding force. When instances merge,
 * IncorporateAddedEffectInstance keeps the longer duration and returns the incoming instance to
 * the pool.
 */
using System.Collections.Generic;
using UnityEngine;

public class ShockbackStatusEffectData : ReusableObjectBase<ShockbackStatusEffectData>, IStatusEffectInstanceData
{
	
	public float _lifetime;
	public bool _spins;
	private float _startTime;
	public bool _stuns = true;
	public bool _weakens = true;
	public float _inflictChance = 1.0f;

	public List<StatusEffectImpactPerTag> _statusEffectImpactsPerTag = new List<StatusEffectImpactPerTag>();

	public bool processing { get; set; }



	/// <summary>
	/// Each matching tag adds its value to _lifetime: a lifetime of 2 with one matching bonus of 1
	/// becomes 3.
	/// </summary>
	public void ModifyImpactPerTag(Entity afflictedEntity)
	{
		for (int i = 0; i < _statusEffectImpactsPerTag.Count; i++)
		{
			if (CYTagsManager.CheckTag(afflictedEntity.gameObject, _statusEffectImpactsPerTag[i]._tag))
			{
				_lifetime += _statusEffectImpactsPerTag[i]._addedImpactValue;
			}
		}
	}

	public bool CheckExpired()
	{
		// The comparison is strict: a lifetime of 2 started at time 10 reads as expired only after
		// Time.time passes 12.
		if (Time.time - _startTime > _lifetime)
		{
			return true;
		}

		return false;
	}

	public float GetRemainingLifetime()
	{
		return _lifetime - (Time.time - _startTime);
	}

	public override void ObjectPoolInit ()
	{
		ResetStartTime ();
	}

	public void ResetStartTime()
	{
		_startTime = Time.time;
	}

	public void ResetLifetime()
	{
		_lifetime = 0;
	}

	public void IncorporateAddedEffectInstance(IStatusEffectInstanceData newEffect)
	{
		var newShockbackEffect = newEffect as ShockbackStatusEffectData;
		// The remaining lifetime is read before the start time is reset.
		// The result is the longer lifetime, timed from now.
		float remainingLifetime = GetRemainingLifetime();
		ResetStartTime ();
		// Example: with 1.5 seconds left and an incoming lifetime of 3, the result is a lifetime
		// of 3 counted from now.
		_lifetime = Mathf.Max (remainingLifetime, newShockbackEffect._lifetime);
		newEffect.Recycle ();
	}

	public StatusEffects _type { get { return StatusEffects.Shockback; } }

	public float InflictChance { get { return _inflictChance; } set { _inflictChance = value; } }

    public override void ObjectPoolRecycle()
    {
        // Restores the same defaults as the field initializers, so a reused instance stuns and
        // weakens unless told otherwise.
        _lifetime = 0;
        _spins = false;
        _weakens = true;
        _stuns = true;
        _startTime = 0;
        _inflictChance = 1f;
        processing = false;
        _statusEffectImpactsPerTag.Clear();
    }
}
