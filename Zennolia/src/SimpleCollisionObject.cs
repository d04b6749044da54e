using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A physics object that is not an entity (debris, projectiles, props). It tells the trigger
/// volumes it touches (ISimpleTriggerCollisionHandler) on its first contact with each and when it
/// leaves, and raises its collisions.
/// </summary>
public class SimpleCollisionObject : MonoBehaviour
{
	public event System.Action<Collision, SimpleCollisionObject> OnCollisionEnterEvent;

	private HashSet<ISimpleTriggerCollisionHandler> _handlers = new HashSet<ISimpleTriggerCollisionHandler>();

	private void OnTriggerEnter(Collider other)
	{
		ISimpleTriggerCollisionHandler handler = other.GetComponent(typeof(ISimpleTriggerCollisionHandler)) as ISimpleTriggerCollisionHandler;
		if (handler != null && _handlers.Add(handler))
		{
			handler.OnSimpleTriggerEnter(this);
		}
	}

	private void OnTriggerExit(Collider other)
	{
		ISimpleTriggerCollisionHandler handler = other.GetComponent(typeof(ISimpleTriggerCollisionHandler)) as ISimpleTriggerCollisionHandler;
		if (handler != null && _handlers.Remove(handler))
		{
			handler.OnSimpleTriggerExit(this);
		}
	}

	private void OnCollisionEnter(Collision collision)
	{
		if (OnCollisionEnterEvent != null) OnCollisionEnterEvent(collision, this);
	}

	public void ForceTriggerCollisionExit(ISimpleTriggerCollisionHandler handler)
	{
		if (_handlers.Remove(handler))
		{
			handler.OnSimpleTriggerExit(this);
		}
	}

	private void OnDisable()
	{
		List<ISimpleTriggerCollisionHandler> handlers = new List<ISimpleTriggerCollisionHandler>(_handlers);
		_handlers.Clear();
		foreach (ISimpleTriggerCollisionHandler handler in handlers)
		{
			handler.OnSimpleTriggerExit(this);
		}
	}
}
