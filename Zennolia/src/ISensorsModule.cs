/*
 * The senses of an entity: what is in range, keyed by int, its alert and attack state, and target
 * visibility. It also controls the sensors' heading, the assigned objects and the sensor cone.
 */
using System.Collections.Generic;
using UnityEngine;

public interface ISensorsModule : IModule
{
	bool HaveObjectsOfInterest { get; }
	Dictionary<int, SightReference> InRangeList { get; }

	/// <summary>
	/// snapToHeading defaults to true; pass false to leave the heading unsnapped.
	/// </summary>
	void SetSensorsHeading(Vector3 heading, bool snapToHeading = true);
	void HitByAttack(GameObject attacker);
	bool IsAttacking();
	bool IsAlerted();
	bool IsAlertedToPlayer();
	float GetTargetVisibility(GameObject target);
	void AssignObject(GameObject obj, UrgencyEnum urgency);
	void ToggleSensorsManager(bool active);
	void ToggleSensorCone(bool active);
	void ClearSensors();
	void AIChangeState(string newState, string newTargetStatus);
	GameObject GetLastSpottedObject();
	void SetTarget(Entity entity, bool needsLoS = true);
}
