using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A missile launcher that, while active, fires at the objects its entity's sensors see every
/// launch interval.
/// </summary>
public class MissileSystemSensorsTargeter : MissileSystemModule
{
	public float launchInterval = 2f;

	private float _nextLaunchTime;

	private List<GameObject> _targets = new List<GameObject>();

	private void Update()
	{
		if (!_abilityActive || Time.time < _nextLaunchTime)
		{
			return;
		}
		_nextLaunchTime = Time.time + launchInterval;
		_targets.Clear();
		foreach (SightReference sightReference in entity.sensors.InRangeList.Values)
		{
			if (sightReference.visibilityState >= VisibilityStates.Visible)
			{
				_targets.Add(sightReference.gameObject);
			}
		}
		FireMissilesNow(_targets);
	}
}
