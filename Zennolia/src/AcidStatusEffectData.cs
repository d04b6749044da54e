/*
 * Pooled data for one acid instance: a lifetime measured from a start time, a degree, and a fade
 * curve that scales the degree by how much lifetime is left. The handler applies tag bonuses,
 * merges later instances into it, polls it for expiry and strength, and recycles it.
 */
using System.Collections.Generic;
using UnityEngine;
using CustomExtensions;

public class AcidStatusEffectData : ReusableObjectBase<AcidStatusEffectData>, IStatusEffectInstanceData {

	public AnimationCurve _gunkFadeCurve;
	public GunkTypes _gunkType;
	public float _lifetime;
	public float _effectDegree;

	public float _inflictChance = 1.0f;
	public List<StatusEffectImpactPerTag> _statusEffectImpactsPerTag = new List<StatusEffectImpactPerTag>();


	/// <summary>
	/// Built once on the first pool init and shared by reference by every instance that has not
	/// been given its own curve.
	/// </summary>
	private static AnimationCurve _defaultFadeCurve;
	private float _startTime;

    public float GetRemainingLifetime()
    {
        return _lifetime - (Time.time - _startTime);
    }

	public override void ObjectPoolInit()
	{
        ResetStartTime();
        if (_defaultFadeCurve == null)
        {
            // tan(pi/4) is 1, so the curve leaves (0,0) with slope 1 and flattens into (1,1).
            var tan = Mathf.Tan(Mathf.PI * 0.25f);
            var defaultFadeCurveKeys = new Keyframe[2];
            defaultFadeCurveKeys[0] = new Keyframe(0.00f, 0.00f, tan, tan);
            defaultFadeCurveKeys[1] = new Keyframe(1.00f, 1.00f, 0.00f, 0.00f);
            _defaultFadeCurve = new AnimationCurve(defaultFadeCurveKeys);
        }
        this._gunkFadeCurve = _defaultFadeCurve;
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
        var newGunkEffect = newEffect as AcidStatusEffectData;
        // Example: lifetime 5 with 3 seconds gone leaves 2; merging a 4-second instance restarts
        // the clock with 4 seconds.
        _lifetime = Mathf.Max(GetRemainingLifetime(), newGunkEffect._lifetime);
        ResetStartTime();
        _effectDegree = Mathf.Max(_effectDegree, newGunkEffect._effectDegree);
        newEffect.Recycle();
    }

    public void ModifyImpactPerTag(Entity afflictedEntity)
    {

        for (int i = 0; i < _statusEffectImpactsPerTag.Count; i++)
        {
            if (CYTagsManager.CheckTag(afflictedEntity.gameObject, _statusEffectImpactsPerTag[i]._tag))
            {
                // Each matching tag adds its value, so two matches of +1 raise degree 3 to 5.
                _effectDegree += _statusEffectImpactsPerTag[i]._addedImpactValue;
            }
        }
    }

    public bool UpdateGunkBlob()
    {
        // The comparison is strictly greater, so at exactly the lifetime the instance still counts
        // as live.
        if (Time.time - _startTime > _lifetime) {
            return false;
        }

	    return true;
    }

    public float GetCurrentEffectStrength()
    {
        // The curve input runs from 1 at the start to 0 at expiry; e.g. a 4-second instance 1
        // second in evaluates the curve at 0.75.
        return _gunkFadeCurve.Evaluate(1f - ((Time.time - _startTime) / _lifetime))* _effectDegree;
    }

    public StatusEffects _type
    {
        get
        {
            return StatusEffects.Acid;
        }
    }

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

    public bool processing { get; set; }

    public override void ObjectPoolRecycle()
    {
        // Clears per-use values; _gunkFadeCurve is reassigned by ObjectPoolInit, and _gunkType is
        // not reset here.
        _lifetime = 0;
        _effectDegree = 0;
        _inflictChance = 1f;
        processing = false;
        _statusEffectImpactsPerTag.Clear();
    }
}
