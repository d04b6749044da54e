/*
 * Stands in as a sensors module that does nothing. Every method is empty, and every query returns
 * a fixed answer: not attacking or alerted, no objects of interest, no in-range list or
 * last-spotted object, and visibility 1 for any target.
 */
using System.Collections.Generic;
using UnityEngine;

public class DummySensorsModule : ISensorsModule, IModule, IShipSensors
{
	public void SetSensorsHeading(Vector3 heading, bool snapToHeading = true)
	{
	}

	public void HitByAttack(GameObject attacker)
	{
	}

	public bool IsAttacking()
	{
		return false;
	}

	public bool IsAlerted()
	{
		return false;
	}

	public bool IsAlertedToPlayer()
	{
		return false;
	}

	public bool HaveObjectsOfInterest
	{
		get
		{
			return false;
		}
	}

	public Dictionary<int, SightReference> InRangeList
	{
		get
		{
			// Callers get null here, not an empty dictionary.
			return null;
		}
	}

	public float GetTargetVisibility(GameObject target)
	{
		// Returns 1 whatever the target is, including null.
		return 1f;
	}

	public void AssignObject(GameObject obj, UrgencyEnum urgency)
	{
	}

	public void ToggleSensorsManager(bool state)
	{
	}

	public void ToggleSensorCone(bool state)
	{
	}

	public void ClearSensors()
	{
	}

	public void AIChangeState(string newState, string newTargetStatus)
	{
	}

	public GameObject GetLastSpottedObject()
	{
		return null;
	}

	public void SetTarget(Entity entity, bool needsLoS)
	{
	}

	public void ApplyStatTable()
	{
	}
}
