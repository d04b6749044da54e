using System.Collections.Generic;

/// <summary>
/// The sensors of an AI unit; entities of its own group (friendly bodies) are never targeted.
/// </summary>
public class AISensorsModule : SensorsModule
{
	private HashSet<BodyModule> _friendlyBodies = new HashSet<BodyModule>();

	protected override int layerMask { get; set; }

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
