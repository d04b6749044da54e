/*
 * A camera target that always counts at full influence and full priority and is never removed. It
 * aims along the focal entity's body forward.
 */
using UnityEngine;

/// <summary>
/// Looks ahead of the player along the way its body faces.
/// </summary>
[System.Serializable]
public class HeadingTarget : DirectionTarget
{
	/// <summary>
	/// The target it reports is the focuser's own focal position, not a point ahead of it.
	/// </summary>
	public override Vector3 actualTarget
	{
		get { return focuser.focalTargetPosition; }
	}

	protected override Vector3 direction
	{
		get
		{
			// Gives a zero direction when there is no focal target, no Entity on it, or no body.
			Entity player = focuser._focalTarget ? focuser._focalTarget.GetComponent<Entity>() : null;
			return player && player.body ? player.body.forward : Vector3.zero;
		}
	}

	public override void UpdateTargetInfluence()
	{
		influence = 1f;
	}

	public override void UpdateTargetPriorityInfluence()
	{
		priorityInfluence = 1f;
	}

	public override bool removeTarget { get { return false; } set { } }

	public override void Remove()
	{
	}
}
