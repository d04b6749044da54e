/*
 * Keeps a stun-and-vulnerable state on an entity while shockback instances are active.
 * ApplyStatusEffect normalises an instance's lifetime, flags the entity Vulnerable if the instance
 * weakens, and starts the stun visuals through GenerateStunEffect. UpdateStatusEffect drops
 * expired instances and clears the Stunned and Vulnerable states once no remaining instance asks
 * for them. _stunned guards the visuals so they spawn once per stun, _spawnedEffects holds them
 * until RemoveStunEffects releases them, and ReapplyActiveEffects moves them onto new sockets
 * after a rebuild.
 */
using System.Collections.Generic;
using UnityEngine;
using CustomExtensions;

public class ShockbackStatusEffect : IStatusEffectHandler
{

	private List<ShockbackStatusEffectData> _activeEffects = new List<ShockbackStatusEffectData>();
	private List<ShockbackStatusEffectData> _expiredEffects = new List<ShockbackStatusEffectData>();
	private List<Socket> _spawnedEffectSockets = new List<Socket>();
	private List<GameObject> _spawnedEffects = new List<GameObject>();

	private bool _stunned = false;

	public StatusEffectProperties _properties { get; set; }


	public void ApplyStatusEffect(IStatusEffectInstanceData newEffect, Entity entity)
	{
		ShockbackStatusEffectData stunEffect = newEffect as ShockbackStatusEffectData;
		stunEffect.ModifyImpactPerTag(entity);
		stunEffect._lifetime *= _properties._lifetimeScalar;
		// A lifetime of zero or less after scaling falls back to _altLifetime, so a
		// _lifetimeScalar of 0 always yields the fallback.
		stunEffect._lifetime = (stunEffect._lifetime > 0) ? stunEffect._lifetime : _properties._altLifetime;

		if (stunEffect._weakens)
		{
			entity.AddEntityState(ModuleStates.Vulnerable);
		}

		// Stun visuals start before the limit check below, so a rejected instance can still begin
		// a stun when none is running.
		GenerateStunEffect(entity, stunEffect);

		// When multiple instances are disallowed, only the first is kept; later ones are recycled
		// without extending it.
		if (_activeEffects.Count < 1 || _properties._multipleStatusEffectInstancesAllowed)
		{
			_activeEffects.Add(stunEffect);
		}
		else
		{
			stunEffect.Recycle();
		}


	}
	private void GenerateStunEffect(Entity entity, ShockbackStatusEffectData stunEffect)
	{
		if (!_stunned && stunEffect._stuns)
		{
			_stunned = true;
			entity.AddEntityState(ModuleStates.Stunned);

			// Spin example: _baseEffectImpact 20 gives an angular velocity of (2, 20, 2), mostly
			// about the vertical axis, and rotation lock is released for the stun's lifetime.
			if (stunEffect._spins && _properties._baseEffectImpact > 0)
			{
				entity.mobility.ReleaseRotationLock(stunEffect._lifetime);
				entity.mobility.angularVelocity = new Vector3(_properties._baseEffectImpact * 0.1f, _properties._baseEffectImpact, _properties._baseEffectImpact * 0.1f);
			}

			if (_properties._spawnedEffect != null)
			{
				// One visual is spawned per matching socket and parented to it with unit local
				// scale; the socket list is kept for ReapplyActiveEffects.
				_spawnedEffectSockets = entity.body.GetSockets(_properties._effectSocketInputType);

				for (int i = 0; i < _spawnedEffectSockets.Count; i++)
				{
					_spawnedEffects.Add (entity.gameObject.InstantiatePooled(_properties._spawnedEffect, _spawnedEffectSockets[i].transform.position, Quaternion.identity));
					_spawnedEffects[_spawnedEffects.Count - 1].transform.parent = _spawnedEffectSockets[i].transform;
					_spawnedEffects[_spawnedEffects.Count - 1].transform.localScale = Vector3.one;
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

		// Expired instances are gathered first and removed after the loop, so the list is not
		// changed while it is indexed. Only unexpired instances set the stuns and weakens flags.
		for (int i = 0; i < _activeEffects.Count; i++)
		{
			if (_activeEffects[i].CheckExpired())
			{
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

		// If the last instance expired in this update, both flags stay false and both states are
		// cleared in the same call.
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
	/// Recycles every instance and clears both states and the visuals at once, whatever lifetime
	/// remains.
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

		// Each visual is told to end through ParticleKillTriggered and is detached from its
		// socket; the list is then emptied so the next stun spawns fresh ones.
		for (int i = 0; i < _spawnedEffects.Count; i++)
		{
			_spawnedEffects[i].GetComponent<ParticleKillTriggered>().Trigger();
			_spawnedEffects[i].transform.parent = null;
		}

		_spawnedEffects.Clear();
	}

    public void OnCollisionNotification(Collider otherCollider, float impactMagnitude)
    {
        
    }

    public int GetActiveCount ()
	{
		return _activeEffects.Count;
	}

	/// <summary>
	/// Unlike UpdateStatusEffect, this also counts instances that are past their lifetime but not
	/// yet removed.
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
	/// Restarts every active instance with revisedDuration and forces it to stun.
	/// GenerateStunEffect acts only for the first instance, and only when the handler is not
	/// already stunned; an empty list changes nothing.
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
				// never runs, so the modulo never divides by zero.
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
