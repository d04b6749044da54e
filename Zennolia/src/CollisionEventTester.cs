/*
 * Lets the inspector choose which of six trigger and collision callbacks to subscribe on this
 * GameObject, and keeps the subscriptions in step with that choice. Each frame Update compares the
 * selected flags with the last applied set. For each flag that differs, it passes the matching
 * empty handler to that event's UseHandler with true or false. The collider's bounds are also
 * drawn in white each frame, and an inspector button can move the collider's GameObject to a named
 * layer.
 */
using System;
using UnityEngine;

public class CollisionEventTester : MonoBehaviour
{
	[Flags]
	public enum CollisionEvents
	{
		OnTriggerEnter = 0x1,
		OnTriggerStay = 0x2,
		OnTriggerExit = 0x4,
		OnCollisionEnter = 0x8,
		OnCollisionStay = 0x10,
		OnCollisionExit = 0x20
	}

	[EnumFlag]
	public CollisionEvents eventsToTest;

	/// <summary>
	/// The flags applied at the last sync. It starts at 0, so any flags selected before the first
	/// Update are subscribed on that frame.
	/// </summary>
	private CollisionEvents _activeEvents;

	private Collider _colliderRef;

	[InspectorButton("TestLayerExclusion", ButtonWidth = 150f)]
	public bool testLayerChange;

	public bool changeLayer;

	public string raycastLayer;

	private Collider _collider
	{
		get
		{
			if (!_colliderRef)
			{
				_colliderRef = GetComponent<Collider>();
			}
			return _colliderRef;
		}
	}

	public void TestLayerExclusion()
	{
		if (!_collider)
		{
			return;
		}
		if (changeLayer)
		{
			_collider.gameObject.layer = LayerMask.NameToLayer(raycastLayer);
		}
	}

	public void Update()
	{
		if (eventsToTest != _activeEvents)
		{
			// Enum.GetValues yields each single flag, so each is checked on its own. Example:
			// selected 0x9 with applied 0x1 subscribes only OnCollisionEnter (0x8) and leaves
			// OnTriggerEnter alone.
			foreach (CollisionEvents collisionEvent in (CollisionEvents[])Enum.GetValues(typeof(CollisionEvents)))
			{
				if ((collisionEvent & eventsToTest) != 0 && (collisionEvent & _activeEvents) == 0)
				{
					SetEventActive(collisionEvent, active: true);
				}
				else if ((collisionEvent & eventsToTest) == 0 && (collisionEvent & _activeEvents) != 0)
				{
					SetEventActive(collisionEvent, active: false);
				}
			}
			_activeEvents = eventsToTest;
		}
		if (_collider)
		{
			DebugDrawHelpers.DebugDrawBounds(_collider.GetAccurateBounds(), Color.white);
		}
	}

	private void SetEventActive(CollisionEvents collisionEvent, bool active)
	{
		switch (collisionEvent)
		{
		case CollisionEvents.OnCollisionEnter:
			OnCollisionEnterHandler.UseHandler(base.gameObject, active, CollisionEnter);
			break;
		case CollisionEvents.OnCollisionStay:
			OnCollisionStayHandler.UseHandler(base.gameObject, active, CollisionStay);
			break;
		case CollisionEvents.OnCollisionExit:
			OnCollisionExitHandler.UseHandler(base.gameObject, active, CollisionExit);
			break;
		case CollisionEvents.OnTriggerEnter:
			OnTriggerEnterHandler.UseHandler(base.gameObject, active, TriggerEnter);
			break;
		case CollisionEvents.OnTriggerStay:
			OnTriggerStayHandler.UseHandler(base.gameObject, active, TriggerStay);
			break;
		case CollisionEvents.OnTriggerExit:
			OnTriggerExitHandler.UseHandler(base.gameObject, active, TriggerExit);
			break;
		}
	}

	public void CollisionEnter(Collision collisionInfo)
	{
	}

	public void CollisionStay(Collision collisionInfo)
	{
	}

	public void CollisionExit(Collision collisionInfo)
	{
	}

	public void TriggerEnter(Collider otherCollider)
	{
	}

	public void TriggerStay(Collider otherCollider)
	{
	}

	public void TriggerExit(Collider otherCollider)
	{
	}
}
