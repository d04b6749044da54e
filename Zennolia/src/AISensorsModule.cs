using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The sensors of an AI unit: sight rays are cast against every layer in its sight mask, and
/// entities of its own group (friendly bodies) are never targeted.
/// </summary>
public class AISensorsModule : SensorsModule
{
	public LayerMask sightMask = -1;

	private HashSet<BodyModule> _friendlyBodies = new HashSet<BodyModule>();

	protected override int layerMask
	{
		get { return sightMask.value; }
		set { sightMask.value = value; }
	}

	public void AddFriendlyBody(BodyModule body)
	{
		_friendlyBodies.Add(body);
	}

	public bool IsFriendly(BodyModule body)
	{
		return _friendlyBodies.Contains(body);
	}

	public override void SetTarget(Entity entity, bool needsLoS)
	{
		if (!IsFriendly(entity.body))
		{
			base.SetTarget(entity, needsLoS);
		}
	}
}
