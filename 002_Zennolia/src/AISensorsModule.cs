using UnityEngine;

/// <summary>
/// The sensors of an AI unit: sight rays are cast against every layer in its sight mask.
/// </summary>
public class AISensorsModule : SensorsModule
{
	public LayerMask sightMask = -1;

	protected override int layerMask
	{
		get { return sightMask.value; }
		set { sightMask.value = value; }
	}

	private System.Collections.Generic.HashSet<BodyModule> _friendlyBodies = new System.Collections.Generic.HashSet<BodyModule>();

	/// <summary>
	/// A body of its own group: never targeted.
	/// </summary>
	public void AddFriendlyBody(BodyModule body)
	{
		_friendlyBodies.Add(body);
	}

	public override void SetTarget(Entity entity, bool needsLoS)
	{
		if (!_friendlyBodies.Contains(entity.body))
		{
			base.SetTarget(entity, needsLoS);
		}
	}
}
