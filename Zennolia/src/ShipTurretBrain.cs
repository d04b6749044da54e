/*
 * Aims a ship-mounted turret. One frame after initialization it looks up the transform hierarchy
 * for the owning AI ship brain, whose target then replaces any target the turret's sensors offer.
 * Each physics step it estimates its own velocity, and the aim point is the target's position
 * advanced along the relative velocity by a solved time of impact.
 */
using System.Collections;
using UnityEngine;

public class ShipTurretBrain : TurretBrain
{
	private ShipAIBase _parentBrain;

	private Vector3 _trackedPos;

	private Vector3 _trackedVelocity;

	public override void Initialize()
	{
		base.Initialize();
		StartCoroutine(WaitForNextFrame());
		_trackedVelocity = Vector3.zero;
		_trackedPos = entity.body.position;
	}

	/// <summary>
	/// Skips ancestors that have no Entity or whose brain is not an AIBrain, stopping at the first
	/// match or at the root.
	/// </summary>
	private IEnumerator WaitForNextFrame()
	{
		yield return null;
		Transform ancestor = entity.transform;
		while (ancestor)
		{
			ancestor = ancestor.parent;
			if (ancestor == null)
			{
				break;
			}
			Entity parentEntity = ancestor.GetComponent<Entity>();
			if (!(parentEntity != null))
			{
				continue;
			}
			AIBrain aiBrain = parentEntity.brain as AIBrain;
			if (aiBrain)
			{
				_parentBrain = aiBrain.shipAiBase;
				break;
			}
		}
	}

	/// <summary>
	/// Finite-difference velocity over one physics step; e.g. 0.2 units moved in a 0.02 s step
	/// gives 10 units/s.
	/// </summary>
	private void FixedUpdate()
	{
		Vector3 position = entity.body.position;
		_trackedVelocity = (position - _trackedPos) / Time.fixedDeltaTime;
		_trackedPos = position;
	}

	/// <summary>
	/// The parent ship's target wins and is marked visible and fully hot at its current position.
	/// </summary>
	protected override void SetTarget(SightReference target)
	{
		if (_parentBrain && _parentBrain.Target)
		{
			SightReference parentTarget = new SightReference(ReferenceTypeEnum.Normal, _parentBrain.Target.gameObject);
			parentTarget.visibilityState = VisibilityStates.Visible;
			base.SetTarget(parentTarget);
			_target._sightReference.lastSeenLocation = _parentBrain.Target.position;
			_target._sightReference.curHeat = 1f;
		}
		else if (target != null)
		{
			base.SetTarget(target);
		}
		else
		{
			base.SetTarget(null);
		}
	}

	protected override void GetTargetActualPosition()
	{
		if (!CustomExtensions.EntityGameObjectExtensions.IsValid(_target._sightReference.gameObject))
		{
			return;
		}
		Vector3 position = _target._sightReference.gameObject.transform.position;
		Vector3 delta = Vector3.zero;
		Vector3 relativeVelocity = Vector3.zero;
		delta = position - entity.body.position;
		relativeVelocity = _target._sightReference.gameObject.GetComponent<Rigidbody>().velocity - _trackedVelocity;
		float timeOfImpact = CalculateTimeOfImpact(delta, relativeVelocity);
		// A non-positive time means no usable solution, so the turret aims at the current
		// position.
		if (timeOfImpact > 0f)
		{
			_targetPos = position + timeOfImpact * relativeVelocity;
		}
		else
		{
			_targetPos = position;
		}
	}

	/// <summary>
	/// Solves a·t² + b·t + c = 0 as 2c/(√D − b), which stays defined when a is zero, and returns -1
	/// when D ≤ 0; e.g. delta (10,0,0), vr (-5,0,0) and own speed 0 give a = -25, b = -100, c = 100
	/// and t ≈ 0.83.
	/// </summary>
	private float CalculateTimeOfImpact(Vector3 delta, Vector3 vr)
	{
		float a = entity.mobility.velocity.sqrMagnitude - vr.sqrMagnitude;
		float b = 2f * Vector3.Dot(vr, delta);
		float c = delta.sqrMagnitude;
		float discriminant = b * b - 4f * a * c;
		if (discriminant > 0f)
		{
			return 2f * c / (Mathf.Sqrt(discriminant) - b);
		}
		return -1f;
	}
}
