/*
 * Tracks acid on one entity and turns it into a movement drag modifier. ApplyStatusEffect routes
 * each incoming instance by gunk type. Blob instances join a list of timed instances, or merge
 * into the first one, and they spawn particles on the body's sockets and start sounds. Gunk
 * instances only raise a shared degree and duration. Each UpdateStatusEffect call rebuilds the
 * total drag from the live blobs plus the shared degree, scales and clamps it, and passes the
 * mobility component only the change since the previous call.
 */
using System.Collections.Generic;
using UnityEngine;
using CustomExtensions;

public class AcidStatusEffect : IStatusEffectHandler
{
    public StatusEffectProperties _properties
    {
        get;
        set;
    }

    /// <summary>
    /// Total drag currently applied by this handler, after scaling and clamping; kept so the next
    /// update can apply only the difference.
    /// </summary>
    private float _dragToAdd;
    /// <summary>
    /// Shared strength and remaining seconds for Gunk-type instances; the degree drops to zero once
    /// the duration falls below zero.
    /// </summary>
    private float _acidDegree;
    private float _acidDuration;

    private AudioSourceClipReference _loopingSound;

    private List<AcidStatusEffectData> _activeEffects = new List<AcidStatusEffectData>();
    private List<AcidStatusEffectData> _expiredEffects = new List<AcidStatusEffectData>();

    private List<Socket> _spawnedEffectSockets = new List<Socket>();
    private List<GameObject> _spawnedEffects = new List<GameObject>();

    public void ApplyStatusEffect(IStatusEffectInstanceData newEffect, Entity entity)
    {
        AcidStatusEffectData acidEffect = newEffect as AcidStatusEffectData;
        acidEffect.ModifyImpactPerTag(entity);
        // Tag bonuses are added to the degree first, then the lifetime is scaled; e.g. lifetime 3
        // with a scalar of 2 lasts 6 seconds.
        acidEffect._lifetime *= _properties._lifetimeScalar;

        if (acidEffect._gunkType == GunkTypes.Blob)
        {
            if (_activeEffects.Count < 1 || _properties._multipleStatusEffectInstancesAllowed) //Only one blob effect per target at a time
            {
                if (_properties._spawnedEffect != null) //Blob Spawn Particle Code
                {
                    // One pooled particle per socket of the configured type, each parented to its
                    // socket with unit local scale so it follows that body part.
                    _spawnedEffectSockets = entity.body.GetSockets(_properties._effectSocketInputType);           
                    for(var i = 0; i < _spawnedEffectSockets.Count; i++)
                    {
                        _spawnedEffects.Add(entity.gameObject.InstantiatePooled(_properties._spawnedEffect, _spawnedEffectSockets[i].transform.position, Quaternion.identity));
                        _spawnedEffects[_spawnedEffects.Count - 1].transform.parent = _spawnedEffectSockets[i].transform;
                        _spawnedEffects[_spawnedEffects.Count - 1].transform.localScale = Vector3.one;
                    }
                }

                _activeEffects.Add(acidEffect);

                GenericStautsEffectSounds SFXEmitter = AudioSourceManager.GetSFXCollection(GenericSFX.StatusEffects) as GenericStautsEffectSounds;
                if (SFXEmitter != null)
                {
                    SFXEmitter.PlayStatusEffectSound(StatusEffects.Acid, GenericStautsEffectSounds.SFXTypes.OnInflict, entity.body.position);

                    // The looping audio component is added to the body only once and reused by
                    // later applications.
                    if (!_loopingSound)
                    {
                        AudioClipReference clipReference = SFXEmitter.GetStatusEffectSound(StatusEffects.Acid, GenericStautsEffectSounds.SFXTypes.InflictLoop);
                        if (clipReference != null)
                        {
                            _loopingSound = entity.body.gameObject.AddComponent<AudioSourceClipReference>();
                            _loopingSound.clip = clipReference;
                        }
                    }
                    if (_loopingSound)
                    {
                        _loopingSound.Play();
                    }
                }
            }
            else
            {
                // Merging keeps the longer of the remaining and new lifetimes and the larger
                // degree, then recycles acidEffect, so it must not be used afterwards.
                _activeEffects[0].IncorporateAddedEffectInstance(acidEffect);
            }
        }
        else if (acidEffect._gunkType == GunkTypes.Gunk)
        {
            // Keeps the strongest degree and the longest duration seen.
            // Example: degree 4 with impact scalar 0.5 is stored as 4, and UpdateAcidEffect
            // multiplies by 0.5, contributing 2.
            _acidDegree = Mathf.Max(_acidDegree, acidEffect._effectDegree);
            _acidDuration = Mathf.Max(_acidDuration, acidEffect._lifetime);
        }
    }

    public void UpdateStatusEffect(Entity inflictedObj, float timeSinceLast)
    {
        // Only the change from the previous total is passed on; e.g. a total that drops from 3 to
        // 2 applies -1, and an unchanged total applies nothing.
        float _prevDragToAdd = _dragToAdd;
        UpdateAcidEffect(timeSinceLast);

        float _dragToApply = _dragToAdd - _prevDragToAdd;
        if (_dragToApply.CompareTo(0) != 0)
        {
            inflictedObj.mobility.ApplyDragModifier(_dragToApply);
        }

        // When no blob instances remain, each spawned particle is triggered and unparented, the
        // list is emptied, the end sound plays and the loop stops; an active Gunk degree does not
        // prevent this.
        if (_activeEffects.Count < 1)
        {
            for (int i = 0; i < _spawnedEffects.Count; i++)
            {
                _spawnedEffects[i].GetComponent<ParticleKillTriggered>().Trigger();
                _spawnedEffects[i].transform.parent = null;
            }
            _spawnedEffects.Clear();

            GenericStautsEffectSounds SFXEmitter = AudioSourceManager.GetSFXCollection(GenericSFX.StatusEffects) as GenericStautsEffectSounds;
            if (SFXEmitter != null)
            {
                SFXEmitter.PlayStatusEffectSound(StatusEffects.Acid, GenericStautsEffectSounds.SFXTypes.InflictEnd, inflictedObj.body.position);
            }

            if (_loopingSound)
            {
                _loopingSound.Stop();
            }
        }
    }

    /// <summary>
    /// Rebuilds _dragToAdd from scratch: the sum of current blob strengths plus the Gunk degree
    /// while its duration lasts, times the impact scalar, clamped to 0..max impact. Example: blobs
    /// at 1.5 and 2.5 plus degree 2 give 6, a scalar of 0.5 gives 3, and a max impact of 2 clamps
    /// it to 2.
    /// </summary>
    void UpdateAcidEffect(float timeSinceLast)
    {
        _dragToAdd = 0f;
        for (int i = 0; i < _activeEffects.Count; i++)
        {
            AcidStatusEffectData gunkEffectData = _activeEffects[i];
            if (gunkEffectData.UpdateGunkBlob())
            {
                _dragToAdd += gunkEffectData.GetCurrentEffectStrength();
            }
            else
            {
                // Expired blobs are collected and removed after the loop, so the list is not
                // changed while it is being walked, and they add no strength in their last update.
                _expiredEffects.Add(gunkEffectData);
            }
        }

        // timeSinceLast counts down the Gunk duration, while blob lifetimes are measured against
        // Time.time.
        _acidDuration -= timeSinceLast;
        if (_acidDuration < 0f)
        {
            _acidDegree = 0f;
        }
        else
        {
            _dragToAdd += _acidDegree;
        }
        _dragToAdd *= _properties._impactScalar;
        _dragToAdd = Mathf.Clamp(_dragToAdd, 0, _properties._maxImpact);

        for (int i = 0; i < _expiredEffects.Count; i++)
        {
            AcidStatusEffectData gunkEffectData = _expiredEffects[i];
            ReusableObjectBase<AcidStatusEffectData>.Recycle(gunkEffectData);
            _activeEffects.Remove(gunkEffectData);
        }
        _expiredEffects.Clear();
    }

    public void RemoveStatusEffect(Entity inflictedObj)
    {
        // Zeroes every blob lifetime, so each one reports expired on the first later update in
        // which time has passed since its start, and teardown happens there.
        for (int i = 0; i < _activeEffects.Count; i++)
        {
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
        // Sockets are fetched again from the current body, and particle j goes to socket j modulo
        // the socket count; e.g. 3 sockets and 5 particles put particles 0 and 3 on socket 0. With
        // no sockets, nothing moves.
        _spawnedEffectSockets = inflictedObj.body.GetSockets(_properties._effectSocketInputType);
        for(var i = 0; i < _spawnedEffectSockets.Count; i++)
        {
            for(var j = 0; j < _spawnedEffects.Count; j++)
            {
                if(j % _spawnedEffectSockets.Count != i)
                {
                    continue;
                }
                _spawnedEffects[j].transform.parent = _spawnedEffectSockets[i].transform;
                _spawnedEffects[j].transform.localScale = Vector3.one;
            }
        }
    }
}
