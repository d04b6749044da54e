/*
 * Base for behaviours attached beside an EffectPort that run DoSpecial on every physics step while
 * active. PortEnabled binds the port and the root parent's Entity and starts the special;
 * PortDisabled clears them and ends it. DurationMode decides when it stops: with the port, after
 * one frame, or after specialDuration seconds of fixed steps.
 */
using System.Collections;
using UnityEngine;

public abstract class EffectPortSpecial : MonoBehaviour
{
	public	ActivationMode	activationMode;
	public	DurationMode	_durationMode;

	public float	specialDuration;

	protected	Entity		_entity;
	protected	bool		_portEnabled;
	protected	EffectPort	_port;

	protected	bool		_specialActive;
	protected	float		_specialActiveCounter;

	public enum ActivationMode : int
	{
		OnPortEnabled,
	}

	public enum DurationMode : int
	{
		WhilePortActive,
		OnEnabled,
		FixedDuration,
	}

	/// <summary>
	/// Swapping the entity moves the ApplyStatTable subscription, so reassigning the same entity
	/// still leaves exactly one.
	/// </summary>
	public Entity entity
	{
		get { return _entity; }
		set
		{
			if (_entity != null)
			{
				_entity.onStatTableDidChange -= ApplyStatTable;
			}
			_entity = value;
			if (_entity != null)
			{
				_entity.onStatTableDidChange += ApplyStatTable;
			}
		}
	}

	public virtual void ApplyStatTable()
	{
	}

	public virtual void PortEnabled(EffectPort port)
	{
		entity = CustomExtensions.RootParentExtensions.GetRootParent(transform).gameObject.GetComponent<Entity>();

		_portEnabled = true;
		_port = port;

		_specialActive = true;
		

		switch (_durationMode)
		{
		case DurationMode.WhilePortActive:
		case DurationMode.FixedDuration:
			break;
			
		case DurationMode.OnEnabled:
			StartCoroutine(DisableNextFrame());
			break;
		}
	}

	public virtual void PortDisabled()
	{
		_portEnabled = false;
		_port = null;

		EndSpecial();
	}

	protected void FixedUpdate()
	{
		if (_specialActive)
		{
			// Example: specialDuration 1 with a 0.02 s step runs DoSpecial about 50 times before
			// EndSpecial; only EndSpecial resets the counter.
			if (_durationMode == DurationMode.WhilePortActive
				|| _durationMode == DurationMode.OnEnabled
				|| (_durationMode == DurationMode.FixedDuration && _specialActiveCounter < specialDuration))
			{
				DoSpecial();
				_specialActiveCounter += Time.fixedDeltaTime;
			}
			else
			{
				EndSpecial();
			}
		}
	}

	protected abstract void DoSpecial();

	protected IEnumerator DisableNextFrame()
	{
		yield return null;
		EndSpecial();
	}

	protected virtual void EndSpecial()
	{
		if (_specialActive)
		{
			_specialActive = false;
			_specialActiveCounter = 0.0f;
		}
	}
}
