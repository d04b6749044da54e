/*
 * Holds one freeze instance: a lifetime measured from _startTime, move, rotation and attack speed
 * modifiers that this class only stores, and per-tag lifetime bonuses. Like the other status data
 * it is pooled, with its clock started in ObjectPoolInit.
 */
using UnityEngine;
using System.Collections.Generic;

public class FrozenStatusEffectData : ReusableObjectBase<FrozenStatusEffectData>, IStatusEffectInstanceData
{
	public float _lifetime;
    public float _moveSpeedModifier;
    public float _rotationSpeedModifier;
    public float _attackSpeedModifier;
    private float _startTime;
    public float _inflictChance = 1.0f;
    public List<StatusEffectImpactPerTag> _statusEffectImpactsPerTag = new List<StatusEffectImpactPerTag>();

    public FrozenStatusEffectData(){ }

    public bool processing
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
                // For freezes a matching tag lengthens the effect rather than strengthening it.
                _lifetime += _statusEffectImpactsPerTag[i]._addedImpactValue;
            }
        }
    }

	public bool CheckExpired()
	{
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
        FrozenStatusEffectData typedNewEffect = newEffect as FrozenStatusEffectData;
        // Only lifetime merges; the incoming instance's speed modifiers are dropped along with it
        // when it is recycled.
        _lifetime = Mathf.Max(GetRemainingLifetime(), typedNewEffect._lifetime); 
        ResetStartTime(); 
        newEffect.Recycle();
	}

    public StatusEffects _type
    {
        get { return StatusEffects.Frozen; }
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
        _inflictChance = 1.0f;
        processing = false;
        // The tag list is cleared in place so a reused instance keeps the same list object.
        _statusEffectImpactsPerTag.Clear();
	}
}
