/*
 * Turns gunk hits into a drag modifier on the entity's mobility. "Gun" hits are stored as fading
 * GunkStatusEffectData blobs. "Gunk" hits only raise a shared degree and duration. Each update
 * UpdateGunkEffect recomputes the total drag from scratch, and UpdateStatusEffect applies only the
 * change from the previous total, so mobility always holds the current amount once.
 */
using UnityEngine;
using System.Collections.Generic;

public class GunkStatusEffect : IStatusEffectHandler
{
    List<GunkStatusEffectData> _activeEffects = new List<GunkStatusEffectData>();
    List<GunkStatusEffectData> _expiredEffects = new List<GunkStatusEffectData>();

    private StatusEffectProperties _loadedProperties;
    private float _dragToAdd;
    private float _gunkDegree;
    private float _gunkDuration;
    
    public StatusEffectProperties _properties
    {
        get { return _loadedProperties; }
        set { _loadedProperties = value; }
    }

    public void ApplyStatusEffect(IStatusEffectInstanceData newEffect, Entity entity)
    {
        GunkStatusEffectData typedNewEffect = newEffect as GunkStatusEffectData;
        typedNewEffect.ModifyImpactPerTag(entity);
        // The lifetime scalar is applied before the branch, so it also scales _gunkDuration for
        // Gunk hits.
        typedNewEffect._lifetime *= _properties._lifetimeScalar;

        // When the hit carries an originator it is passed on to the entity's damage module, which
        // is cast to DamageModule.
        if(typedNewEffect._damageOriginator != null)
        {
            (entity.damage as DamageModule).SetDamageOriginator(typedNewEffect._damageOriginator);
        }

        // Gun hits become fading blobs, stored or merged into the first blob as the properties
        // allow.
        if (typedNewEffect._gunkType == GunkTypes.Gun)
        {
            if (_activeEffects.Count < 1 || _properties._multipleStatusEffectInstancesAllowed)
            {
                _activeEffects.Add(typedNewEffect);
            }
            else
            {
                _activeEffects[0].IncorporateAddedEffectInstance(typedNewEffect);
            }
        }
        else if (typedNewEffect._gunkType == GunkTypes.Gunk)
        {
            // Gunk hits are not stored as instances. The larger degree and duration are kept; the
            // scalars are applied on entry and in UpdateGunkEffect.
            _gunkDegree = Mathf.Max(_gunkDegree, typedNewEffect._effectDegree);
            _gunkDuration = Mathf.Max(_gunkDuration, typedNewEffect._lifetime);
        }
    }

    public void UpdateStatusEffect(Entity inflictedObj, float timeSinceLast)
    {
        float oldDrag = _dragToAdd;

        // UpdateGunkEffect overwrites _dragToAdd, so the old value must be saved first.
        UpdateGunkEffect(timeSinceLast);

        // Only the difference is applied: a total going from 0.5 to 0.3 applies -0.2.
        float dragChange = _dragToAdd - oldDrag;
		if (dragChange.CompareTo(0.0f) != 0)
		{
            inflictedObj.mobility.ApplyDragModifier(dragChange);
		}
    }

    private void UpdateGunkEffect(float timeSinceLast)
    {
        _dragToAdd = 0.0f;
        for (int i = 0; i < _activeEffects.Count; i++)
        {   
            GunkStatusEffectData gunkBlob = _activeEffects[i];
            if (gunkBlob.UpdateGunkBlob())
            {
                _dragToAdd += gunkBlob.GetCurrentEffectStrength();
            }
            else
            {
                _expiredEffects.Add(gunkBlob);
            }
        }

        // The duration keeps falling below zero; once degree is reset, the next Gunk hit's
        // Mathf.Max picks its own values.
        _gunkDuration -= timeSinceLast;
        if (_gunkDuration < 0.0f)
        {
            _gunkDegree = 0.0f;
        }
        else
        {
            _dragToAdd += _gunkDegree;
        }

        // Example: blobs 0.4 plus gunk 0.6 give 1.0; with _impactScalar 0.5 that is 0.5, then
        // clamped to a _maxImpact of 0.4.
        _dragToAdd *= _properties._impactScalar;
        _dragToAdd = Mathf.Clamp(_dragToAdd, 0.0f, _properties._maxImpact);

        // Expired blobs are recycled and removed after the sum, so the list is not changed while
        // it is walked.
        for (int i = 0; i < _expiredEffects.Count; i++)
        {
            GunkStatusEffectData gunkBlobToRemove = _expiredEffects[i];
            GunkStatusEffectData.Recycle(gunkBlobToRemove);
            _activeEffects.Remove(gunkBlobToRemove);
        }
        _expiredEffects.Clear();
    }

    public void RemoveStatusEffect(Entity inflictedObj)
    {
        for (int i = 0; i < _activeEffects.Count; i++)
        {
            // Only blobs are ended here; the Gunk degree and duration keep counting down on their
            // own.
            _activeEffects[i].ResetLifetime();
        }
    }

    public void OnCollisionNotification(Collider otherCollider, float impactMagnitude)
    {
    }

    public int GetActiveCount()
    {
        return _activeEffects.Count;
    }

    public void ReapplyActiveEffects(Entity inflictedObj)
    {

    }
}
