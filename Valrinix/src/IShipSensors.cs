using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The ship's sensors as the AI reads them: the objects in range by instance id, and the heading
/// the sensors look along.
/// </summary>
public interface IShipSensors
{
	Dictionary<int, SightReference> InRangeList { get; }
	void ToggleSensorsManager(bool state);
	void SetSensorsHeading(Vector3 heading, bool snapToHeading = true);
	void ClearSensors();
}
