using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A trigger collider of an entity's body. When it touches a collider that carries an
/// IEntityTriggerCollisionHandler, it tells its entity, which tells the handler once per entity.
/// </summary>
public class EntityTriggerCollider : MonoBehaviour
{
	private Entity _entity;
	private HashSet<IEntityTriggerCollisionHandler> _handlers = new HashSet<IEntityTriggerCollisionHandler>();

	private Entity entity
	{
		get
		{
			if (!_entity) _entity = GetComponentInParent<Entity>();
			return _entity;
		}
	}

	private void OnTriggerEnter(Collider other)
	{
		IEntityTriggerCollisionHandler handler = other.GetComponent(typeof(IEntityTriggerCollisionHandler)) as IEntityTriggerCollisionHandler;
		if (handler != null && entity && _handlers.Add(handler))
		{
			entity.TriggerCollisionEnter(this, handler);
		}
	}

	private void OnTriggerExit(Collider other)
	{
		IEntityTriggerCollisionHandler handler = other.GetComponent(typeof(IEntityTriggerCollisionHandler)) as IEntityTriggerCollisionHandler;
		if (handler != null && _handlers.Remove(handler) && entity)
		{
			entity.TriggerCollisionExit(this, handler);
		}
	}

	/// <summary>
	/// Leaves every handler it touches, as if the collider had moved away (the entity went to the
	/// background).
	/// </summary>
	public void SilentTriggerExit()
	{
		List<IEntityTriggerCollisionHandler> handlers = new List<IEntityTriggerCollisionHandler>(_handlers);
		_handlers.Clear();
		if (!entity) return;
		foreach (IEntityTriggerCollisionHandler handler in handlers)
		{
			entity.TriggerCollisionExit(this, handler);
		}
	}

	/// <summary>
	/// Forgets the contact; the entity forcing the exit notifies the handler itself.
	/// </summary>
	public void ForceCollisionExit(IEntityTriggerCollisionHandler handler)
	{
		_handlers.Remove(handler);
	}
}
