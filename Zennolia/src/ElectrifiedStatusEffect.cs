/*
 * Applies an electrified state to an entity as one timed instance at a time. ApplyStatusEffect
 * ignores new instances while one is active or within 1.5 seconds of the last expiry. Otherwise it
 * scales the lifetime, sets the Elec entity state, spawns socket particles, plays sounds and, for
 * the player, shows a HUD warning. UpdateStatusEffect recycles expired instances and, in the
 * update where the last one goes, records the expiry time and undoes all of that.
 */
using System.Collections.Generic;
using UnityEngine;
using CustomExtensions;

public class ElectrifiedStatusEffect : IStatusEffectHandler
{
    public StatusEffectProperties _properties
    {
        get;
        set;
    }

    private AudioSourceClipReference _loopingSound;

    private List<ElectrifiedStatusEffectData> _activeEffects = new List<ElectrifiedStatusEffectData>();
    private List<ElectrifiedStatusEffectData> _expiredEffects = new List<ElectrifiedStatusEffectData>();

    private List<Socket> _spawnedEffectSockets = new List<Socket>();
    private List<GameObject> _spawnedEffects = new List<GameObject>();
    
    /// <summary>
    /// Time.time of the last full expiry; ApplyStatusEffect reads it to enforce the gap.
    /// </summary>
    private float _timeOfLastExpired;
    private const float _kMinSpreadImpactMagnitude = 15f;
    private const float _kMinIntervalBetweenEffect = 1.5f;

    public void ApplyStatusEffect(IStatusEffectInstanceData newEffect, Entity entity)
    {
        if (_activeEffects.Count > 0)
        {
            return;
        }

        // Example: an expiry at 10 s rejects a new instance at 11 s and accepts one at 11.6 s. On
        // a new handler the field starts at 0, so the gap also applies during the first 1.5 s of
        // play.
        if (_activeEffects.Count < 1 && Time.time - _timeOfLastExpired < _kMinIntervalBetweenEffect)
        {
            return;
        }
        
        ElectrifiedStatusEffectData elecEffect = newEffect as ElectrifiedStatusEffectData;
        elecEffect.ModifyImpactPerTag(entity);
        // Tag bonuses add seconds before scaling; e.g. 2 s plus 1 s with a scalar of 1.5 gives 4.5
        // s.
        elecEffect._lifetime *= _properties._lifetimeScalar;

	    // Set here and cleared in UpdateStatusEffect when the last instance expires.
	    entity.AddEntityState(ModuleStates.Elec);
	    if(_activeEffects.Count < 1)
	    {
		    if(_properties._spawnedEffect != null)//Elec Spawn Particle Code
		    {
			    // One pooled particle per socket of the configured type, parented with unit local
			    // scale.
			    _spawnedEffectSockets = entity.body.GetSockets(_properties._effectSocketInputType);
			    for(var i = 0; i < _spawnedEffectSockets.Count; i++)
			    {
				    _spawnedEffects.Add(entity.gameObject.InstantiatePooled(_properties._spawnedEffect, _spawnedEffectSockets[i].transform.position, Quaternion.identity));
				    _spawnedEffects[_spawnedEffects.Count - 1].transform.parent = _spawnedEffectSockets[i].transform;
				    _spawnedEffects[_spawnedEffects.Count - 1].transform.localScale = Vector3.one;
			    }
		    }

		    GenericStautsEffectSounds SFXEmitter = AudioSourceManager.GetSFXCollection(GenericSFX.StatusEffects) as GenericStautsEffectSounds;
		    if (SFXEmitter != null)
		    {
			    SFXEmitter.PlayStatusEffectSound(StatusEffects.Electrified, GenericStautsEffectSounds.SFXTypes.OnInflict, entity.body.position);

			    // The looping audio component is added to the body once and reused on later
			    // inflictions.
			    if (!_loopingSound)
			    {
				    AudioClipReference clipReference = SFXEmitter.GetStatusEffectSound(StatusEffects.Electrified, GenericStautsEffectSounds.SFXTypes.InflictLoop);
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

	    if (_activeEffects.Count < 1 || _properties._multipleStatusEffectInstancesAllowed) //Only one effect per target at a time
        {
            _activeEffects.Add(elecEffect);
            
            // Only a PlayerEntity gets the HUD warning; UpdateStatusEffect takes it down.
            if(entity is PlayerEntity)
            {
	            PlayerHUDController.Instance.AddStatusEffectWarning(StatusEffects.Electrified);
            }
        }
        else
        {
            // Merging keeps the longer remaining lifetime and recycles elecEffect.
            _activeEffects[0].IncorporateAddedEffectInstance(elecEffect);
        }
    }

    public void UpdateStatusEffect(Entity inflictedObj, float timeSinceLast)
    {
        // Returning while empty means the teardown below runs only in the update where the last
        // instance expires.
        if (_activeEffects.Count < 1)
        {
            return;
        }

        // Expired instances are gathered first and removed afterwards, so _activeEffects is not
        // changed during the walk.
        for (int i = 0; i < _activeEffects.Count; i++)
        {
            if (_activeEffects[i].CheckExpired())
            {
                _expiredEffects.Add(_activeEffects[i]);
            }
        }

        for (int i = 0; i < _expiredEffects.Count; i++)
        {
            ReusableObjectBase<ElectrifiedStatusEffectData>.Recycle(_expiredEffects[i]);
            _activeEffects.Remove(_expiredEffects[i]);
        }
        _expiredEffects.Clear();
        
        if (_activeEffects.Count < 1)
        {
	        // Starts the 1.5-second gap checked in ApplyStatusEffect.
	        _timeOfLastExpired = Time.time;
            for (int i = 0; i < _spawnedEffects.Count; i++)
            {
                _spawnedEffects[i].GetComponent<ParticleKillTriggered>().Trigger();
                _spawnedEffects[i].transform.parent = null;
            }
            _spawnedEffects.Clear();
            
            GenericStautsEffectSounds SFXEmitter = AudioSourceManager.GetSFXCollection(GenericSFX.StatusEffects) as GenericStautsEffectSounds;
            if (SFXEmitter != null)
            {
                SFXEmitter.PlayStatusEffectSound(StatusEffects.Electrified, GenericStautsEffectSounds.SFXTypes.InflictEnd, inflictedObj.body.position);
            }
            if (_loopingSound)
            {
                _loopingSound.Stop();
            }
            inflictedObj.RemoveEntityState(ModuleStates.Elec);
            if(inflictedObj is PlayerEntity)
            {
                if(_activeEffects.Count == 0)
                {
                    PlayerHUDController.Instance.RemoveStatusEffectWarning(StatusEffects.Electrified);
                }
            }
        }
    }

    public void RemoveStatusEffect(Entity inflictedObj)
    {
        // Zeroes each lifetime so the instances report expired on a later update once time has
        // passed, and the normal teardown runs then.
        for (int i = 0; i < _activeEffects.Count; i++)
        {
            _activeEffects[i].ResetLifetime();
        }
    }

    public void OnCollisionNotification(Collider otherCollider, float impactMagnitude)
    {
    }

    private DamageInfo GenerateStubDamageInfo()
    {
        DamageInfo newInfo = ReusableObjectBase<DamageInfo>.NewObject();
        // Random.Range with ints excludes the upper bound, so the ID falls in 0..int.MaxValue-1.
        newInfo._damageID = Random.Range(0, int.MaxValue);
        newInfo._damageTypes.Add(DamageTypes.Elec);
        newInfo._directedDamage = false;
        newInfo._overflow = false;
        return newInfo;
    }

    public int GetActiveCount()
    {
        return _activeEffects.Count;
    }
    
    public bool IsStunned()
    {
        return _activeEffects.Count > 0;
    }
    
    public void ReapplyActiveEffects(Entity inflictedObj)
    {
        // Sockets come from the current body; particle j is reparented to socket j modulo the
        // socket count, and nothing moves when there are no sockets.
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
