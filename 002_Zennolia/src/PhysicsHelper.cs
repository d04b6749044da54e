using UnityEngine;

public static class PhysicsHelper
{
	/// <summary>
	/// Weakens a push against the way a body already moves fast: the part of the force along the
	/// velocity shrinks as the speed nears maxImpact (none left at maxImpact).
	/// </summary>
	public static Vector3 GetDragDampenedAccelerationForce(Vector3 velocity, float maxImpact, Vector3 force)
	{
		if (maxImpact <= 0f || velocity.sqrMagnitude <= 0f) return force;
		Vector3 direction = velocity.normalized;
		float along = Vector3.Dot(force, direction);
		if (along <= 0f) return force;
		float damping = 1f - Mathf.Clamp01(velocity.magnitude / maxImpact);
		return force - direction * along * (1f - damping);
	}
}
