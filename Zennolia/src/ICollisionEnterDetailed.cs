using UnityEngine;

/// <summary>
/// A module that gets the collision enter events of the colliders it registered with its entity.
/// </summary>
public interface ICollisionEnterDetailed
{
	void OnCollisionEnter(Collision collision);
}
