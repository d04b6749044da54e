using UnityEngine;

/// <summary>
/// A module that gets the collision exit events of the colliders it registered with its entity.
/// </summary>
public interface ICollisionExitDetailed
{
	void OnCollisionExit(Collision collision);
}
