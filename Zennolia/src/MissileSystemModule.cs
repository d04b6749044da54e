using System.Collections.Generic;
using CustomExtensions;
using UnityEngine;

/// <summary>
/// A missile launcher ability: fires one missile from the launcher toward each target.
/// </summary>
public class MissileSystemModule : AbilityModule
{
	public GameObject missilePrefab;

	public void FireMissilesNow(List<GameObject> targets)
	{
		foreach (GameObject target in targets)
		{
			if (!missilePrefab || !target)
			{
				continue;
			}
			Vector3 heading = target.transform.position - transform.position;
			gameObject.InstantiatePooled(missilePrefab, transform.position, heading == Vector3.zero ? transform.rotation : Quaternion.LookRotation(heading));
		}
	}
}
