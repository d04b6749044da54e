/*
 * Per-entity dispatcher that creates one handler per configured effect type at Start and gives it
 * its StatusEffectProperties. Each frame it ticks every handler with the time since the last
 * frame, and it routes inflicted instances to the handler for their type.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class StatusEffectScript : MonoBehaviour
{

	public StatusEffectProperties[] _handledStatusEffects;

	/// <summary>
	/// Keyed by the effect enum cast to int; Dictionary.Add throws if _handledStatusEffects lists a
	/// type twice.
	/// </summary>
	private Dictionary<int, IStatusEffectHandler> _activeEffects = new Dictionary<int, IStatusEffectHandler>();

	private float _timeOfLastUpdate;

	private DamageModule _damageModule;

	void Start()
	{
		_damageModule = gameObject.GetComponent<DamageModule>();

		foreach (var statusEffect in _handledStatusEffects)
		{
			if (GetTypeOfStatusEffect(statusEffect._effectType) != null)
			{
				_activeEffects.Add((int)statusEffect._effectType, Activator.CreateInstance(GetTypeOfStatusEffect(statusEffect._effectType)) as IStatusEffectHandler);
				_activeEffects[(int)statusEffect._effectType]._properties = statusEffect;
			}
		}
	}

	void Update()
	{
		// Measured with Time.time. On the first frame _timeOfLastUpdate is still 0, so the step
		// equals the whole time since start.
		float deltaTime = Time.time - _timeOfLastUpdate;
		_timeOfLastUpdate = Time.time;

		foreach (var effect in _activeEffects)
		{
			effect.Value.UpdateStatusEffect(_damageModule.entity, deltaTime);
		}
	}

	public bool InflictStatusEffect(IStatusEffectInstanceData effect)
	{
		// Returns false and leaves processing unset when no handler exists for the instance's
		// type.
		if (_activeEffects.ContainsKey((int)(effect._type)))
		{
			_activeEffects[(int)(effect._type)].ApplyStatusEffect(effect, _damageModule.entity);
			effect.processing = true;
			return true;
		}

		return false;
	}

	private Type GetTypeOfStatusEffect(StatusEffects effect)
	{
		// Only Gunk maps to a handler type here; any other type yields null and is skipped in
		// Start.
		switch (effect)
		{
			case StatusEffects.Gunk:
				return typeof(GunkStatusEffect);
		}

		return null;
	}

}
