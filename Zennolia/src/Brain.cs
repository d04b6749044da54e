using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Base of the modules that decide what an entity does. It keeps the pickup receivers of the entity
/// by pickup type and reaches the passives controller on the same GameObject.
/// </summary>
public class Brain : Module, IBrain
{
	public static IBrain dummyModule = new DummyBrain();

	protected Dictionary<PickupType, List<IPickupReceiver>> _pickupReceivers = new Dictionary<PickupType, List<IPickupReceiver>>();

	protected PassivesController _passivesController;

	protected List<ContextTrigger> _contextTriggers = new List<ContextTrigger>();

	public virtual object aiBase
	{
		get { return null; }
	}

	public override void Initialize()
	{
		base.Initialize();
		_passivesController = GetComponent<PassivesController>();
		if (_passivesController) _passivesController._entity = entity;
	}

	public virtual bool IsPlayerTarget()
	{
		return false;
	}

	public virtual void ToggleTrackableObjectActive(bool active)
	{
		enabled = active;
	}

	public PassivesController GetPassivesController()
	{
		return _passivesController;
	}

	public void RegisterPickupReceiver(IPickupReceiver receiver, PickupType type)
	{
		List<IPickupReceiver> receivers;
		if (!_pickupReceivers.TryGetValue(type, out receivers))
		{
			receivers = new List<IPickupReceiver>();
			_pickupReceivers.Add(type, receivers);
		}
		if (!receivers.Contains(receiver)) receivers.Add(receiver);
	}

	public void DeregisterPickupReceiver(IPickupReceiver receiver, PickupType type)
	{
		List<IPickupReceiver> receivers;
		if (_pickupReceivers.TryGetValue(type, out receivers)) receivers.Remove(receiver);
	}

	/// <summary>
	/// Offers a pickup to the receiver that needs it most; false when none takes it.
	/// </summary>
	public bool ReceivePickup(PickupType type, float value, GameObject pickupObject)
	{
		List<IPickupReceiver> receivers;
		if (!_pickupReceivers.TryGetValue(type, out receivers)) return false;
		IPickupReceiver best = null;
		float bestNeed = 0f;
		foreach (IPickupReceiver receiver in receivers)
		{
			float need = receiver.DegreePickupIsNeeded(type);
			if (need > bestNeed)
			{
				best = receiver;
				bestNeed = need;
			}
		}
		bool received = best != null && best.ReceivePickup(type, value, pickupObject);
		if (received) entity.hudRenderer.PickupReceived(type, value);
		else entity.hudRenderer.PickupRejected(type, value);
		return received;
	}

	public virtual void NotifyOnDealDamageToObject(GameObject damagedObject)
	{
	}

	public virtual void NotifyOnDestroyObject(GameObject destroyedObject)
	{
	}

	/// <summary>
	/// A context trigger the entity stands in. From the next frame on, it is activated for the
	/// entity as soon as its conditions pass, for as long as the entity stays registered.
	/// </summary>
	public virtual void RegisterContextTrigger(ContextTrigger trigger)
	{
		if (_contextTriggers.Contains(trigger)) return;
		_contextTriggers.Add(trigger);
		StartCoroutine(ActivateWhenSatisfied(trigger));
	}

	private System.Collections.IEnumerator ActivateWhenSatisfied(ContextTrigger trigger)
	{
		do
		{
			yield return null;
		}
		while (trigger && _contextTriggers.Contains(trigger) && !trigger.ActivateContextTrigger(entity));
	}

	public virtual void DeRegisterContextTrigger(ContextTrigger trigger)
	{
		_contextTriggers.Remove(trigger);
	}
}
