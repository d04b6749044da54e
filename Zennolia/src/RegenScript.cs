using CustomExtensions;
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;

/*-----------------------------------------------------------------------------
RegenScript: Controls regeneration of health given the script attached to this
gameobject. The health of this model will start regenerating at the given
rate, but only after a set amount of cooldown time after getting
hit. When health is regenerating, an effect is spawned on a status effect
socket of the entity if one is found.
-----------------------------------------------------------------------------*/
[RequireComponent(typeof(DamageModule))]
public class RegenScript : MonoBehaviour
{
	public float healthRegenPerSecond;
	public float cooldownBeforeRegen;
	public GameObject regenParticle;

	private DamageModule                _damageModule;
	private float                       _lastTakeDamageTime;
	private bool                        _cooling;
	private bool                        _regenerating;
	private Socket                      _socketToUse;
	private GameObject                  _spawnedRegenEffect;
	
	private const  Socket.InputType     _kSocketType      = Socket.InputType.StatusEffect;
	private const  float                _kMinRegenEffectTime = 1f;

	void Start()
	{
		this._damageModule = GetComponent<DamageModule>();

		this._damageModule.OnTakeDamage     += this.OnTakeDamage;
		this._damageModule.OnEnableEffects  += this.OnEnableEffects;
		this._damageModule.OnDisableEffects += this.OnDisableEffects;

		// Picks a socket right away instead of waiting for the first enable event.
		this.OnEnableEffects();
	}

	void OnEnableEffects()
	{
		var sockets = this._damageModule.entity.body.GetSockets(_kSocketType);
		if (sockets.Count > 0)
		{
			// A random socket is chosen on every enable, so the effect may move between sockets.
			this._socketToUse = sockets[UnityEngine.Random.Range(0, sockets.Count)];
		}
		else
		{
			Debug.LogError(string.Format("Unable to find status effect socket on entity, '{0}'", this._damageModule.entity.body.name));
		}
	}

	void OnDisableEffects()
	{
		this.StopRegen();
	}

	void OnTakeDamage()
	{
		// Store the time that damage was given
		this._lastTakeDamageTime = Time.time;

		// Stop any currently in-progress regeneration
		if (this._regenerating)
		{
			this.StopRegen();
		}

		// If we're not cooling down, then..
		if (!this._cooling)
		{
			// .. let's do that
			this.StartCoroutine(this.CooldownRegen());
		}
	}

	IEnumerator CooldownRegen()
	{
		this._cooling = true;


		// Wait for cooldown time
		while ((Time.time - this._lastTakeDamageTime) < this.cooldownBeforeRegen)
		{
			yield return null;
		}


		// Stop cooling
		this._cooling = false;

		// Start regenerating
		this.StartCoroutine(this.RegenerateHealth());
	}

	IEnumerator RegenerateHealth()
	{
		// This must run before _regenerating is set, because InitiateRegen spawns the effect only
		// while that flag is false.
		this.InitiateRegen();

		// Start regenerating
		this._regenerating = true;

		// Remember the time we start regenerating so we can calculate effect times ad a minimum
		var startRegenTime = Time.time;

		// Wait for the first cycle of regeneration so that we have
		// a minimum of ~1.0 seconds enabled effects. Look at _kMinRegenEffectTime
		// above.
		yield return new WaitForSeconds(1f / this.healthRegenPerSecond);

		// Each tick heals exactly 1, so the rate is ticks per second; a rate of 4 gives 0.25 s per
		// tick. The loop ends on full health or when StopRegen clears the flag.
		while (this._regenerating && this._damageModule.healthPercentage < 1f)
		{
			yield return new WaitForSeconds(1f / this.healthRegenPerSecond);
			this._damageModule.IncreaseHealth(1f);
		}

		// If we haven't shown the effects for the minimum time, then
		// keep them active for a little longer.
		float timeSinceStartRegen = Time.time - startRegenTime;
		// Keeps the effect visible for at least one second in total, even if health filled sooner.
		if (timeSinceStartRegen < _kMinRegenEffectTime)
		{
			yield return new WaitForSeconds(_kMinRegenEffectTime - timeSinceStartRegen);
		}

		// Stop the regeneration process
		this.StopRegen();
	}

	private void InitiateRegen()
	{
		// Without a socket no effect is spawned, but regeneration still runs.
		if (!_regenerating && 
		    this._socketToUse != null)
		{
			// Spawn the regeneration effect on the socket.
			_spawnedRegenEffect = this._damageModule.gameObject.InstantiatePooled(this.regenParticle, this._socketToUse.transform.position, Quaternion.identity);
			_spawnedRegenEffect.transform.parent = this._socketToUse.transform;
		}
	}

	private void StopRegen()
	{
		// Calling this when not regenerating does nothing, so repeated calls are harmless.
		if (this._regenerating)
		{
			this._regenerating = false;

			// Remove the spawned regeneration effect.
			if (this._spawnedRegenEffect != null )
			{
				this._spawnedRegenEffect.DestroyPooled();
				this._spawnedRegenEffect = null;
			}
		}
	}
	
	void OnPoolDisable()
	{
		this.StopRegen();
		base.StopAllCoroutines();
	}
}
