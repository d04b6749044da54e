using UnityEngine;

/// <summary>
/// A module that gets the collision stay events of the colliders it registered with its entity.
/// </summary>
public interface ICollisionStayDetailed
{
	void OnCollisionStay(Collision collision);
}
