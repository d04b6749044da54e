/*
 * An entity's brain: it answers whether it targets the player and takes registrations for pickup
 * receivers and context triggers.
 */
using UnityEngine;

public interface IBrain : IModule
{
	object aiBase { get; }

	bool IsPlayerTarget();

	/// <summary>
	/// May return null: GrappleModule checks the result before it calls OnForcefulGrappleRelease.
	/// </summary>
	PassivesController GetPassivesController();

	void RegisterPickupReceiver(IPickupReceiver receiver, PickupType type);

	void DeregisterPickupReceiver(IPickupReceiver receiver, PickupType type);

	void NotifyOnDealDamageToObject(GameObject damagedObject);

	void NotifyOnDestroyObject(GameObject destroyedObject);

	void RegisterContextTrigger(ContextTrigger trigger);

	void DeRegisterContextTrigger(ContextTrigger trigger);
}
