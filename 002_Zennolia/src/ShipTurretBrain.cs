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
		// The parent lookup waits one frame. Until then _parentBrain is null, so SetTarget uses
		// the target passed in.
		StartCoroutine(WaitForNextFrame());
		_trackedVelocity = Vector3.zero;
		// Seeding with the current position makes the first FixedUpdate measure zero velocity
		// instead of a jump from the origin.
		_trackedPos = entity.body.position;
	}

	private IEnumerator WaitForNextFrame()
	{
		yield return null;
		Transform transform = entity.transform;
		// Walks up the ancestors. Entities without an AIBrain are passed over, and the first
		// ancestor whose brain is an AIBrain supplies the ship brain.
		while ((bool)transform)
		{
			transform = transform.parent;
			if (transform == null)
			{
				break;
			}
			Entity parentEntity = transform.GetComponent<Entity>();
			if (!(parentEntity != null))
			{
				continue;
			}
			AIBrain aIBrain = parentEntity.brain as AIBrain;
			if ((bool)aIBrain)
			{
				_parentBrain = aIBrain.shipAiBase;
				break;
			}
		}
	}

	private void FixedUpdate()
	{
		Vector3 position = entity.body.position;
		Vector3 vector = position - _trackedPos;
		// Velocity is estimated from the change in position over one fixed step.
		_trackedVelocity = vector / Time.fixedDeltaTime;
		_trackedPos = position;
	}

	protected override void SetTarget(SightReference target)
	{
		// The parent ship's target overrides whatever this turret sensed, and is marked visible
		// with full heat.
		if ((bool)_parentBrain && (bool)_parentBrain.Target)
		{
			SightReference sightReference = new SightReference(ReferenceTypeEnum.Normal, _parentBrain.Target.gameObject);
			sightReference.visibilityState = VisibilityStates.Visible;
			base.SetTarget(sightReference);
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
		Vector3 zero = Vector3.zero;
		Vector3 zero2 = Vector3.zero;
		zero = position - entity.body.position;
		// This is the target's velocity relative to the moving turret, so the target needs a
		// Rigidbody.
		zero2 = _target._sightReference.gameObject.GetComponent<Rigidbody>().velocity - _trackedVelocity;
		float num = CalculateTimeOfImpact(zero, zero2);
		// A non-positive result, including the -1 sentinel, means no lead, so the turret aims at
		// the current position.
		if (num > 0f)
		{
			Vector3 targetPos = position + num * zero2;
			_targetPos = targetPos;
		}
		else
		{
			_targetPos = position;
		}
	}

	/// <summary>
	/// Returns a root of a·t² + b·t + c in the form 2c/(√D − b). For example, with turret speed 0,
	/// vr (2,0,0) and delta (10,0,0): a=-4, b=40, c=100, D=3200, t≈12.07, so the aim leads by about
	/// 24 units.
	/// </summary>
	private float CalculateTimeOfImpact(Vector3 delta, Vector3 vr)
	{
		float num = entity.mobility.velocity.sqrMagnitude - vr.sqrMagnitude;
		float num2 = 2f * Vector3.Dot(vr, delta);
		float sqrMagnitude = delta.sqrMagnitude;
		float num3 = num2 * num2 - 4f * num * sqrMagnitude;
		if (num3 > 0f)
		{
			return 2f * sqrMagnitude / (Mathf.Sqrt(num3) - num2);
		}
		return -1f;
	}
}
