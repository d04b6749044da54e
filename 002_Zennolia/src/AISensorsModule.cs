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
}
