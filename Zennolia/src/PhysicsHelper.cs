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

	/// <summary>
	/// A push scaled for the target's mass: a body of baseMass takes it whole, and massDampener
	/// (0 to 1) says how far a heavier or lighter body's share follows baseMass / mass. A target
	/// without a rigidbody takes the force unchanged.
	/// </summary>
	public static float GetDampenedAccelerationForce(GameObject target, float force, float baseMass, float massDampener)
	{
		Rigidbody body = target.GetComponent<Rigidbody>();
		if (!body || body.mass <= 0f) return force;
		return force * Mathf.Lerp(1f, baseMass / body.mass, massDampener);
	}
}
