using UnityEngine;

/// <summary>
/// Hears its ObjectMagnet: a thing entering the magnet's range (activate), leaving it
/// (deactivate), and touching the magnetised object (pickup).
/// </summary>
public interface IMagnetListener
{
	ObjectMagnet magnetHandler { get; set; }
	void OnMagnetPickupContact(MagnetCollider magnetCollider, GameObject otherRoot, Collision collisionInfo = null);
	void OnMagnetActivateContact(MagnetCollider magnetCollider, GameObject otherRoot, Collision collisionInfo = null);
	void OnMagnetDeactivateContact(GameObject otherRoot);
}
