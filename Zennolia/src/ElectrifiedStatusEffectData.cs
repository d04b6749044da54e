/*
 * Pooled data for one electrified instance: a lifetime in seconds measured from a start time set
 * at pool init. Tag matches extend the lifetime, the handler polls it for expiry, and merging
 * restarts the clock with the longer remaining time.
 */
using System.Collections.Generic;
using UnityEngine;
using CustomExtensions;

public class ElectrifiedStatusEffectData : ReusableObjectBase<ElectrifiedStatusEffectData>, IStatusEffectInstanceData
{
    public float _lifetime;

    public float _inflictChance = 1.0f;
    public List<StatusEffectImpactPerTag> _statusEffectImpactsPerTag = new List<StatusEffectImpactPerTag>();

    private float _startTime;

    public bool processing { get; set; }

    public void ModifyImpactPerTag(Entity afflictedEntity)
    {

        for (int i = 0; i < _statusEffectImpactsPerTag.Count; i++)
        {
            if (CYTagsManager.CheckTag(afflictedEntity.gameObject, _statusEffectImpactsPerTag[i]._tag))
            {
                // Tag values add seconds here, not strength; two matches of +0.5 extend 2 s to 3
                // s.
                _lifetime += _statusEffectImpactsPerTag[i]._addedImpactValue;
            }
        }
    }

    public bool CheckExpired()
    {
        // The comparison is strictly greater, so a zero lifetime expires once any time has passed
        // since the start.
        return Time.time - _startTime > _lifetime;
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
        _lifetime = 0f;
    }

    public void IncorporateAddedEffectInstance(IStatusEffectInstanceData newEffect)
    {
        ElectrifiedStatusEffectData newElecEffect = newEffect as ElectrifiedStatusEffectData;
        // Example: a 3 s lifetime with 1 s gone leaves 2; a new 1.5 s instance keeps 2 s from now.
        // newEffect is recycled and must not be used afterwards.
        _lifetime = Mathf.Max(GetRemainingLifetime(), newElecEffect._lifetime);
        ResetStartTime();
        newEffect.Recycle();
    }

    public StatusEffects _type { get { return StatusEffects.Electrified; } }

    public float InflictChance
    {
        get
        {
            return _inflictChance;
        }
        set
        {
            _inflictChance = value;
        }
    }

    public override void ObjectPoolRecycle()
    {
        _lifetime = 0;
        _startTime = 0;
        _inflictChance = 1f;
        processing = false;
        _statusEffectImpactsPerTag.Clear();
    }
}
