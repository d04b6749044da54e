using UnityEngine;

/// <summary>
/// A scripted look toward a direction from a point (the way into a dungeon), removed by its owner.
/// </summary>
[System.Serializable]
public class DynamicDirectionTarget : DirectionTarget
{
	public Transform origin;
	public Vector3 lookDirection = Vector3.forward;
	private bool _removeTarget;

	public override Vector3 actualTarget
	{
		get { return origin ? origin.position : focuser.focalTargetPosition; }
	}

	protected override Vector3 direction
	{
		get { return lookDirection.normalized; }
	}

	public override void UpdateTargetInfluence()
	{
		influence = 1f;
	}

	public override void UpdateTargetPriorityInfluence()
	{
		priorityInfluence = 1f;
	}

	public override bool removeTarget
	{
		get { return _removeTarget; }
		set { _removeTarget = value; }
	}

	public override void Remove()
	{
		_removeTarget = false;
	}
}
