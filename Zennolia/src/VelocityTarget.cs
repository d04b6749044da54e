/*
 * Points the camera ahead of the player along its flat velocity, weighted by speed; the target
 * never removes itself, since removeTarget always reads false and Remove does nothing.
 */
using UnityEngine;

/// <summary>
/// Looks ahead of the player along its velocity, the further the faster it goes.
/// </summary>
[System.Serializable]
public class VelocityTarget : DirectionTarget
{
	public float maxSpeed = 50f;

	private Vector3 velocity
	{
		get
		{
			Entity player = focuser._focalTarget ? focuser._focalTarget.GetComponent<Entity>() : null;
			return player ? player.mobility.velocity : Vector3.zero;
		}
	}

	public override Vector3 actualTarget
	{
		get { return focuser.focalTargetPosition; }
	}

	protected override Vector3 direction
	{
		get { return new Vector3(velocity.x, 0f, velocity.z).normalized; }
	}

	public override void UpdateTargetInfluence()
	{
		// Flat speed over maxSpeed, clamped to 0..1: a speed of 25 with maxSpeed 50 gives 0.5, and
		// 80 gives 1; with no focal target or Entity the velocity is zero, so this is 0.
		influence = Mathf.Clamp01(new Vector3(velocity.x, 0f, velocity.z).magnitude / maxSpeed);
	}

	public override void UpdateTargetPriorityInfluence()
	{
		priorityInfluence = influence;
	}

	public override bool removeTarget { get { return false; } set { } }

	public override void Remove()
	{
	}
}
