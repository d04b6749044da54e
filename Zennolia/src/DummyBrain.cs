using UnityEngine;

/// <summary>
/// Stands in an empty brain slot: no AI, no passives, pickups go nowhere.
/// </summary>
public class DummyBrain : IBrain
{
	public object aiBase { get { return null; } }

	public bool IsPlayerTarget() { return false; }

	public PassivesController GetPassivesController() { return null; }

	public void RegisterPickupReceiver(IPickupReceiver receiver, PickupType type) { }

	public void DeregisterPickupReceiver(IPickupReceiver receiver, PickupType type) { }

	public void RegisterContextTrigger(ContextTrigger trigger) { }

	public void DeRegisterContextTrigger(ContextTrigger trigger) { }

	public void NotifyOnDealDamageToObject(GameObject damagedObject) { }

	public void NotifyOnDestroyObject(GameObject destroyedObject) { }

	public void ApplyStatTable() { }
}
