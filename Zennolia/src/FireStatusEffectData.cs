/*
 * Holds one burn instance: its rate as a fraction of maximum health per second, its lifetime
 * measured from _startTime, and per-tag rate bonuses. Instances are pooled, so ObjectPoolInit
 * starts the clock and ObjectPoolRecycle resets the fields for reuse.
 */
using UnityEngine;
using System.Collections.Generic;

public class FireStatusEffectData : ReusableObjectBase<FireStatusEffectData>, IStatusEffectInstanceData
{
	public float _lifetime;
	private float _startTime;
    public float _percentHealthDamagePerSecond;
    public float _inflictChance = 1.0f;
    public List<StatusEffectImpactPerTag> _statusEffectImpactsPerTag = new List<StatusEffectImpactPerTag>();
    
    public FireStatusEffectData(){}

    public bool processing
    {
        get;
        set;
    }

    public GameObject _statusEffectOriginator
    {
        get;
        set;
    }

    public void ModifyImpactPerTag(Entity afflictedEntity)
    {
        for (int i = 0; i < _statusEffectImpactsPerTag.Count; i++)
        {
            if (afflictedEntity.gameObject.CheckTag(_statusEffectImpactsPerTag[i]._tag))
            {
                // Each matching tag adds its value, so 0.02 with one +0.01 match becomes 0.03.
                _percentHealthDamagePerSecond += _statusEffectImpactsPerTag[i]._addedImpactValue;
            }
        }
    }

	public bool CheckExpired()
	{
		// Strict comparison: a zero lifetime counts as expired once any time has passed since
		// _startTime.
		return (Time.time - _startTime > _lifetime);
	}

    public float GetRemainingLifetime()
    {
        return _lifetime - (Time.time - _startTime);
    }

	public override void ObjectPoolInit()
	{
		ResetStartTime();
	}

    public void ResetStartTime()
    {
		_startTime = Time.time;
    }

    public void ResetLifetime()
    {
        _lifetime = 0.0f;
    }

	public void IncorporateAddedEffectInstance(IStatusEffectInstanceData newEffect)
	{
        FireStatusEffectData typedNewEffect = newEffect as FireStatusEffectData;
        // Example: lifetime 6 started 4 s ago leaves 2; an incoming 5 makes the lifetime 5,
        // counted from now.
        _lifetime = Mathf.Max(GetRemainingLifetime(), typedNewEffect._lifetime); 
        ResetStartTime(); 
        // The stronger burn rate wins.
        _percentHealthDamagePerSecond = Mathf.Max(_percentHealthDamagePerSecond, typedNewEffect._percentHealthDamagePerSecond); 
        // The incoming instance goes back to the pool here, so the caller must drop it.
        newEffect.Recycle();
	}

    public StatusEffects _type
    {
        get { return StatusEffects.Fire;}
    }

    public float InflictChance
    {
        get { return _inflictChance; }
        set { _inflictChance = value; }
    }

	public override void ObjectPoolRecycle()
    {   
        _lifetime = 0.0f;
        _startTime = 0.0f;
        _percentHealthDamagePerSecond = 0;
        _inflictChance = 1.0f;
        processing = false;
        // The tag list is cleared in place, so a reused instance keeps the same list object.
        _statusEffectImpactsPerTag.Clear();
	}
}
