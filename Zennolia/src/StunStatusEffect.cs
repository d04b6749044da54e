/*
 * Follows the same stun-and-vulnerable flow as the shockback handler, with extra steps. Instances
 * flagged _forceApply bypass lifetime scaling and the single-instance limit. Player entities get a
 * HUD warning, the start and end of a stun play sounds, and ship engines are disabled while
 * stunned and have their effects re-enabled afterward. _stunned guards the visuals and the looping
 * sound so each starts once per stun, and RemoveStunEffects undoes all of them.
 */
using System.Collections.Generic;
using UnityEngine;
using CustomExtensions;

public class StunStatusEffect : IStatusEffectHandler
{
	private List<StunStatusEffectData> _activeEffects = new List<StunStatusEffectData>();
	private List<StunStatusEffectData> _expiredEffects = new List<StunStatusEffectData>();
	private List<Socket> _spawnedEffectSockets = new List<Socket>();
	private List<GameObject> _spawnedEffects = new List<GameObject>();

	private AudioSourceClipReference _loopingSound;

	private bool _stunned = false;

	public StatusEffectProperties _properties { get; set; }

	public void ApplyStatusEffect(IStatusEffectInstanceData newEffect, Entity entity)
	{
        
		StunStatusEffectData stunEffect = newEffect as StunStatusEffectData;
		stunEffect.ModifyImpactPerTag(entity);
		// Forced instances keep their given lifetime unscaled, though a non-positive one still
		// falls back to _altLifetime on the next line.
		if (!stunEffect._forceApply)
			stunEffect._lifetime *= _properties._lifetimeScalar;
		stunEffect._lifetime = (stunEffect._lifetime > 0) ? stunEffect._lifetime : _properties._altLifetime;
	
		
		if (stunEffect._weakens)
		{
			entity.AddEntityState(ModuleStates.Vulnerable);
		}

		GenerateStunEffect(entity, stunEffect);

		// A forced instance is always kept, even beside an existing one when multiples are
		// disallowed. The HUD warning is added only for kept instances, so a recycled one shows
		// nothing.
		if (_activeEffects.Count < 1 || stunEffect._forceApply || _properties._multipleStatusEffectInstancesAllowed)
		{
			_activeEffects.Add(stunEffect);
            if (entity is PlayerEntity)
            {
                PlayerHUDController.Instance.AddStatusEffectWarning(StatusEffects.Stun);
            }
        } 
		else
		{
			stunEffect.Recycle();
		}

		// DISABLE ENGINE IF EFFECT IS APPLIED IN AIR
		ShipEngineModule engineScript = entity.mobility as ShipEngineModule;
		// Checks _stunned after GenerateStunEffect, so the engine is disabled whether this
		// instance or an earlier one started the stun, but not for a non-stunning instance on an
		// unstunned entity.
		if (engineScript != null && _stunned)
		{
			engineScript.DisableEngine();
		}

	}

	private void GenerateStunEffect(Entity entity, StunStatusEffectData stunEffect)
	{
		if (!_stunned && stunEffect._stuns)
		{
			_stunned = true;
			entity.AddEntityState(ModuleStates.Stunned);

			// Spin example: _baseEffectImpact 20 gives an angular velocity of (2, 20, 2), with
			// rotation lock released for the stun's lifetime.
			if (stunEffect._spins && _properties._baseEffectImpact > 0)
			{
				entity.mobility.ReleaseRotationLock(stunEffect._lifetime);
				entity.mobility.angularVelocity = new Vector3(_properties._baseEffectImpact * 0.1f, _properties._baseEffectImpact, _properties._baseEffectImpact * 0.1f);
			}

			if (_properties._spawnedEffect != null)
			{
				_spawnedEffectSockets = entity.body.GetSockets(_properties._effectSocketInputType);

				for (int i = 0; i < _spawnedEffectSockets.Count; i++)
				{
					_spawnedEffects.Add (entity.gameObject.InstantiatePooled(_properties._spawnedEffect, _spawnedEffectSockets[i].transform.position, Quaternion.identity));
					_spawnedEffects[_spawnedEffects.Count - 1].transform.parent = _spawnedEffectSockets[i].transform;
					_spawnedEffects[_spawnedEffects.Count - 1].transform.localScale = Vector3.one;
				}

				// Sounds play only when a spawned visual is configured, matching the same check in
				// RemoveStunEffects.
				GenericStautsEffectSounds sfxCollection = AudioSourceManager.GetSFXCollection(GenericSFX.StatusEffects) as GenericStautsEffectSounds;
				if (sfxCollection != null)
				{
					sfxCollection.PlayStatusEffectSound(StatusEffects.Stun, GenericStautsEffectSounds.SFXTypes.OnInflict, entity.body.position);
					// The looping source is added to the body's object once and reused on later
					// stuns. Unity's object null check also treats a destroyed component as
					// missing, so in that case a new one is added.
					if (!_loopingSound)
					{
						AudioClipReference loopingClip = sfxCollection.GetStatusEffectSound(StatusEffects.Stun, GenericStautsEffectSounds.SFXTypes.InflictLoop);
						if (loopingClip != null)
						{
							_loopingSound = entity.body.gameObject.AddComponent<AudioSourceClipReference>();
							_loopingSound.clip = loopingClip;
						}
					}

					if (_loopingSound)
					{
						_loopingSound.Play();
					}
				}
			}
		}
	}

	public void UpdateStatusEffect(Entity inflictedObj, float timeSinceLast)
	{
		

		if (_activeEffects.Count < 1)
		{
			return;
		}

		bool stuns = false;
		bool weakens = false;

		// Only unexpired instances set the stuns and weakens flags, so an instance past its
		// lifetime no longer holds either state.
		for (int i = 0; i < _activeEffects.Count; i++)
		{
			if (_activeEffects[i].CheckExpired())
			{
				//_expiredEffects: processed outside of iteration to avoid collection modification errors that sometimes occurs on this loop.
				_expiredEffects.Add(_activeEffects[i]);
			}
			else
			{
				if (_activeEffects[i]._stuns)
				{
					stuns = true;
				}

				if (_activeEffects[i]._weakens)
				{
					weakens = true;
				}
			}
		}

		for (int i = 0; i < _expiredEffects.Count; i++)
		{
			_expiredEffects[i].Recycle();
			_activeEffects.Remove(_expiredEffects[i]);
		}

		_expiredEffects.Clear();

		// If the last instance expired in this update, both flags stay false and both states clear
		// in the same call.
		if (!weakens)
		{
			inflictedObj.RemoveEntityState(ModuleStates.Vulnerable);
		}

		if (!stuns && _stunned)
		{
			RemoveStunEffects(inflictedObj);
		}
	}

	// Allows for a status effect to be removed before the lifetime expires from the external source
	public void RemoveStatusEffect(Entity inflictedObj)
	{
		RemoveStunStatusEffect(inflictedObj);
	}

	/// <summary>
	/// Recycles every instance whatever lifetime remains, then clears Vulnerable and, through
	/// RemoveStunEffects, the stun itself.
	/// </summary>
	public void RemoveStunStatusEffect(Entity inflictedObj)
	{
		for (int i = 0; i < _activeEffects.Count; i++)
		{
			_activeEffects[i].Recycle();
		}

		_activeEffects.Clear();
		inflictedObj.RemoveEntityState(ModuleStates.Vulnerable);
		RemoveStunEffects(inflictedObj);
	}

	private void RemoveStunEffects(Entity inflictedObj)
	{
		_stunned = false;
		inflictedObj.RemoveEntityState(ModuleStates.Stunned);

		// Each visual is triggered to end and detached; the list is emptied so the next stun
		// spawns fresh ones.
		for (int i = 0; i < _spawnedEffects.Count; i++)
		{
			_spawnedEffects[i].GetComponent<ParticleKillTriggered>().Trigger();
			_spawnedEffects[i].transform.parent = null;
		}

		_spawnedEffects.Clear();

		if (_properties._spawnedEffect != null)
		{
			GenericStautsEffectSounds sfxCollection = AudioSourceManager.GetSFXCollection(GenericSFX.StatusEffects) as GenericStautsEffectSounds;
			if (sfxCollection != null)
			{
				sfxCollection.PlayStatusEffectSound(StatusEffects.Stun, GenericStautsEffectSounds.SFXTypes.InflictEnd, inflictedObj.body.position);
			}

			// The looping source is stopped but kept, so the next stun replays it.
			if (_loopingSound)
			{
				_loopingSound.Stop();
			}
		}

		// RE-ENABLE ENGINE EFFECTS
		ShipEngineModule engineScript = inflictedObj.mobility as ShipEngineModule;
		// Runs each time a stun ends on a ShipEngineModule, pairing with DisableEngine in
		// ApplyStatusEffect.
		if (engineScript != null)
		{
			engineScript.EnableEngineEffects();
		}

        if (inflictedObj is PlayerEntity)
        {
            // Coming from UpdateStatusEffect, expired instances are already gone, so the warning
            // stays while non-stunning instances remain. RemoveStunStatusEffect empties the list
            // first, so from there the warning always clears.
            if(_activeEffects.Count == 0)
            {
                PlayerHUDController.Instance.RemoveStatusEffectWarning(StatusEffects.Stun);
            }
        }
	}

    public void OnCollisionNotification(Collider otherCollider, float impactMagnitude)
    {
        
    }

    public int GetActiveCount ()
	{
		return _activeEffects.Count;
	}

	/// <summary>
	/// Counts instances not yet removed, including ones past their lifetime.
	/// </summary>
	public bool IsStunned()
	{
		for (int i = 0; i < _activeEffects.Count; i++)
		{
			if (_activeEffects[i]._stuns)
			{
				return true;
			}
		}

		return false;
	}

	public bool IsWeakened()
	{
		for (int i = 0; i < _activeEffects.Count; i++)
		{
			if (_activeEffects[i]._weakens)
			{
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Restarts every active instance with revisedDuration and forces stunning. Only the first
	/// GenerateStunEffect call acts, and only when not already stunned; an empty list changes
	/// nothing, and the engine is not touched here.
	/// </summary>
	public void ReviseStunStatusEffect(Entity entity, float revisedDuration, bool endWeakenedState)
	{
		for (int i = 0; i < _activeEffects.Count; i++)
		{
			_activeEffects[i].ResetStartTime();
			_activeEffects[i]._lifetime = revisedDuration;

			_activeEffects[i]._stuns = true;

			if (endWeakenedState)
			{
				_activeEffects[i]._weakens = false;
			}

			GenerateStunEffect(entity, _activeEffects[i]);
		}


	}

	public void ReapplyActiveEffects(Entity inflictedObj)
	{
		//Protocol for handling new sockets upon rebuilds. Verify status effect sockets intact, then reapply any existing effects to the new sockets.
		_spawnedEffectSockets = inflictedObj.body.GetSockets(_properties._effectSocketInputType);

		for (int i = 0; i < _spawnedEffectSockets.Count; i++)
		{
			for (int n = 0; n < _spawnedEffects.Count; n++)
			{
				// Visual n goes to socket n modulo the socket count: four visuals on two sockets
				// put 0 and 2 on socket 0, and 1 and 3 on socket 1. With no sockets the outer loop
				// never runs.
				if (n % _spawnedEffectSockets.Count != i)
				{
					continue;
				}
				_spawnedEffects[n].transform.parent = _spawnedEffectSockets[i].transform;
				_spawnedEffects[n].transform.localScale = Vector3.one;
			}
		}
	}

}
