using System.Collections.Generic;
using UnityEngine;
using CustomExtensions;

using Random = UnityEngine.Random;

/// <summary>
/// This is a placeholder for droids on a parent speeder which
/// block the parent from obtaining sensor information.
/// </summary>
public class DeferredSensorsModule : SensorsModule
{
	protected ISensorsModule			_deferredSensors;
	
	protected override int layerMask { get; set; }

	public override void Initialize()
	{
		base.Initialize();
		// Starts from the parent, so the unit must be mounted; the nearest Entity above it
		// supplies the sensors, and without one the forwarding members have nothing to call.
		var root = entity.transform.parent.GetRootParent(false, true);
		var rootEntity = root ? root.GetComponent<Entity>() : null;
		if (rootEntity)
			SetDeferredSensors(rootEntity.sensors);
	}

	public void SetDeferredSensors(ISensorsModule sensors)
	{
		_deferredSensors = sensors;
	}

	/// <summary>
	/// Every forwarding member requires SetDeferredSensors to have run first, either from
	/// Initialize or called directly.
	/// </summary>
	public override void HitByAttack(GameObject attacker)
	{
		_deferredSensors.HitByAttack(attacker);
	}

	public override bool IsAttacking()
	{
		return _deferredSensors.IsAttacking();
	}

	public override bool IsAlerted()
	{
		return _deferredSensors.IsAlerted();
	}

	public override GameObject GetLastSpottedObject()
	{
		return _deferredSensors.GetLastSpottedObject();
	}

	public override void SetTarget(Entity entity, bool needsLoS)
	{
		_deferredSensors.SetTarget(entity, needsLoS);
	}
	
	public override void ToggleSensorCone(bool state)
	{
		_deferredSensors.ToggleSensorCone(state);
	}

	public override void AIChangeState(string action, string status)
	{
		
	}

	public override void AssignObject(GameObject obj, UrgencyEnum urgency)
	{
		_deferredSensors.AssignObject(obj, urgency);
	}

	/// <summary>
	/// Left empty, like the heading, state-change and manager calls, so a rider never clears, turns
	/// or toggles the vehicle's sensors.
	/// </summary>
	public override void ClearSensors()
	{
		
	}

	public override float GetTargetVisibility(GameObject target)
	{
		return _deferredSensors.GetTargetVisibility(target);
	}

	public override bool HaveObjectsOfInterest
	{
		get
		{
			return _deferredSensors.HaveObjectsOfInterest;
		}
	}

	public override Dictionary<int, SightReference> InRangeList
	{
		get 
		{
			return _deferredSensors.InRangeList;
		}
	}

	public override void SetSensorsHeading(Vector3 heading, bool snapToHeading = false)
	{
		
	}

	public override void ToggleSensorsManager(bool state)
	{
		
	}
}
