/*
 * Holds one gunk blob whose strength fades along an AnimationCurve over its lifetime, plus per-tag
 * degree bonuses and the entity that caused it. It is pooled: ObjectPoolInit restarts the clock
 * and assigns the shared default curve, and ObjectPoolRecycle clears values and the originator.
 */
using UnityEngine;
using System.Collections.Generic;

public class GunkStatusEffectData : ReusableObjectBase<GunkStatusEffectData>, IStatusEffectInstanceData
{
    public AnimationCurve _gunkFadeCurve;
    public GunkTypes _gunkType;
	public float _lifetime;
	private float _startTime;
    public float _effectDegree;
    public float _inflictChance = 1.0f;
    public List<StatusEffectImpactPerTag> _statusEffectImpactsPerTag = new List<StatusEffectImpactPerTag>();
    public Entity _damageOriginator;
    /// <summary>
    /// Built once and shared by every instance.
    /// </summary>
    private static AnimationCurve _defaultFadeCurve;

    public GunkStatusEffectData(){}

    public float GetRemainingLifetime()
    {
        return _lifetime - (Time.time - _startTime);
    }   

	public override void ObjectPoolInit()
	{
		ResetStartTime();

        if (_defaultFadeCurve == null)
        {
            // Tan of 45 degrees is 1, so the curve leaves (0, 0) with slope 1 and flattens at (1,
            // 1).
            float offsetTan = Mathf.Tan(45.0f * Mathf.Deg2Rad);

            Keyframe[] defaultFadeKeyframes = new Keyframe[] { new Keyframe(0.0f, 0.0f, offsetTan, offsetTan),
                                                               new Keyframe(1.0f, 1.0f, 0.0f, 0.0f)           };

            _defaultFadeCurve = new AnimationCurve(defaultFadeKeyframes);
        }

        // Assigned on every pool init, so any curve set during earlier use of a reused instance is
        // replaced.
        _gunkFadeCurve = _defaultFadeCurve;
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
        GunkStatusEffectData typedNewEffect = newEffect as GunkStatusEffectData;
        _lifetime = Mathf.Max(GetRemainingLifetime(), typedNewEffect._lifetime); 
        ResetStartTime(); 
        // Start time resets, so the merged blob fades again from full strength at the larger
        // degree.
        _effectDegree = Mathf.Max(_effectDegree, typedNewEffect._effectDegree); 
        newEffect.Recycle();
	}

    public void ModifyImpactPerTag(Entity afflictedEntity)
    {
        for (int i = 0; i < _statusEffectImpactsPerTag.Count; i++)
        {
            if (afflictedEntity.gameObject.CheckTag(_statusEffectImpactsPerTag[i]._tag))
            {
                _effectDegree += _statusEffectImpactsPerTag[i]._addedImpactValue;
            }
        }
    }

    public bool UpdateGunkBlob()
    {
		// A zero lifetime counts as expired at once, which also keeps GetCurrentEffectStrength
		// from dividing by zero, since the handler only calls it after this returns true.
		if (_lifetime == 0 || (Time.time - _startTime > _lifetime))
		{
			return false;
		}
        return true;
    }

    public float GetCurrentEffectStrength()
    {
        // The curve input runs from 1 at the start to 0 at expiry; with degree 0.8, lifetime 4 and
        // 1 s elapsed, the result is curve(0.75) × 0.8.
        return _gunkFadeCurve.Evaluate(1 - (Time.time - _startTime) / _lifetime) * _effectDegree;
    }

    public StatusEffects _type
    {
        get { return StatusEffects.Gunk; }
    }

    public float InflictChance
    {
        get { return _inflictChance; }
        set { _inflictChance = value; }
    }

    public bool processing
    {
        get;
        set;
    }

	public override void ObjectPoolRecycle()
    {   
        _lifetime = 0;
        _effectDegree = 0;
        _inflictChance = 1.0f;
        processing = false;
        _statusEffectImpactsPerTag.Clear();
        _damageOriginator = null;
	}
}
