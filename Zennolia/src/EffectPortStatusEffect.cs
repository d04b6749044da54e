/*
 * Spawns a pooled trigger region at the port's reference point when the port is enabled, and
 * registers itself with that region's handler as listener for both entities and simple collision
 * objects. An object entering the region gets the effect once right away if the duration mode is
 * OnEnabled or the mode is OnTriggerEntry. Otherwise it is kept in a set, DoSpecial reapplies the
 * effect to every held object on each call, and exiting removes it. EndSpecial returns the region
 * to the pool and empties both sets. Subclasses supply the actual effect through the two
 * ApplyEffect overrides.
 */
using CustomExtensions;
using UnityEngine;

using System.Collections.Generic;

public class EffectPortStatusEffect : EffectPortSpecial, IEntityTriggerCollisionListener, ISimpleTriggerCollisionListener {
	public enum StatusEffectMode {
		OnTriggerEntry,
		Sustained,
	}
			
	public GameObject effectRegionColliderObj;
	public StatusEffectMode _statusEffectMode;

	protected GameObject _effectRegionCollider;

	protected ArcRegion _arcRegion;

	/// <summary>
	/// HashSets, so an object that enters twice without leaving is still held and affected only
	/// once per DoSpecial call.
	/// </summary>
	protected HashSet<SimpleCollisionObject> _simpleObjects = new HashSet<SimpleCollisionObject>();		// Simple objects entered in range
	protected HashSet<Entity> _entityObjects = new HashSet<Entity>();		// Entities entered in range

	public override void PortEnabled(EffectPort port)
	{
		base.PortEnabled(port);
		
		_effectRegionCollider = gameObject.InstantiatePooled(effectRegionColliderObj, port.referencePoint.position, Quaternion.LookRotation(port.referencePoint.forward));

		TriggerCollisionRootHandler handler = _effectRegionCollider.GetComponent<TriggerCollisionRootHandler>();
		if (handler)
		{
			handler.RegisterEntityTriggerCollisionListener(this);
			handler.RegisterSimpleTriggerCollisionListener(this);
		}

		_arcRegion = _effectRegionCollider.GetComponent<ArcTriggerCollider>().arcRegion;
		// Parenting to the reference point makes the region follow the port as it moves and turns.
		_effectRegionCollider.transform.parent = _port.referencePoint;
	}

	protected override void DoSpecial()
	{
		foreach (Entity enemy in _entityObjects)
		{
			if (enemy != null)	// The Entity could have been destroyed while in range
				ApplyEffect(enemy);
		}
		
		foreach (SimpleCollisionObject simpleObj in _simpleObjects)
		{
			if (simpleObj != null)
				ApplyEffect(simpleObj);
		}
	}
	
	protected virtual void ApplyEffect(Entity entityObj) {}

	protected virtual void ApplyEffect(SimpleCollisionObject simpleObj) {}

	protected override void EndSpecial()
	{
		// Guarded by _specialActive, so a repeated EndSpecial does not try to return the same
		// pooled region twice.
		if (_specialActive)
		{
			base.EndSpecial();

			gameObject.DestroyPooled(_effectRegionCollider);

			_entityObjects.Clear();
			_simpleObjects.Clear();
		}
	}

	public void OnEntityTriggerEnter(Entity triggerEntity)
	{
		if (triggerEntity == null)
			return;

		if (_durationMode == DurationMode.OnEnabled || _statusEffectMode == StatusEffectMode.OnTriggerEntry)
			ApplyEffect(triggerEntity);
		else
			_entityObjects.Add(triggerEntity);
	}

	public void OnEntityTriggerExit(Entity triggerEntity)
	{
		// Removing an object that was never added does nothing, so exits after immediate-mode
		// entries are harmless.
		_entityObjects.Remove(triggerEntity);
	}

	public void OnSimpleTriggerEnter(SimpleCollisionObject simpleObject)
	{
		if (simpleObject == null)
			return;

		if (_durationMode == DurationMode.OnEnabled || _statusEffectMode == StatusEffectMode.OnTriggerEntry)
			ApplyEffect(simpleObject);
		else
			_simpleObjects.Add(simpleObject);
	}

	public void OnSimpleTriggerExit(SimpleCollisionObject simpleObject)
	{
		_simpleObjects.Remove(simpleObject);
	}
}
