using UnityEngine;

public interface IPickupReceiver
{
	/// <summary>
	/// 0 when the pickup is not needed, up to 1 when it is needed most.
	/// </summary>
	float DegreePickupIsNeeded(PickupType type);

	bool ReceivePickup(PickupType type, float value, GameObject pickupObject, string resourceToAdd = null);
}
