using UnityEngine;

/// <summary>
/// A fixed gun's brain: each frame it takes the hottest visible reference its sensors hold as the
/// target, turns the body toward the target's position, attacks while the target is visible and
/// fires ability 0 at it.
/// </summary>
public class TurretBrain : Brain, MonoBehaviourUpdateManager.IUpdateReceiver
{
	public enum TurretBehaviorState
	{
		Idle,
		Attacking
	}

	protected class TurretTarget
	{
		public SightReference _sightReference;
	}

	/// <summary>
	/// Degrees per second the body turns toward the target.
	/// </summary>
	public float rotationSpeed = 180f;

	protected TurretBehaviorState _behaviorState;

	protected bool _initialized;

	protected TurretTarget _target = new TurretTarget();

	protected Vector3 _targetPos;

	public override void Initialize()
	{
		base.Initialize();
		_initialized = true;
		MonoBehaviourUpdateManager.AddMonoUpdateReceiver(this);
	}

	public override void Detach()
	{
		MonoBehaviourUpdateManager.RemoveMonoUpdateReceiver(this);
		_behaviorState = TurretBehaviorState.Idle;
		_target._sightReference = null;
		base.Detach();
	}

	public override void OnDestroy()
	{
		MonoBehaviourUpdateManager.RemoveMonoUpdateReceiver(this);
		base.OnDestroy();
	}

	public virtual void UpdateManaged()
	{
		SightReference best = null;
		foreach (SightReference sightReference in entity.sensors.InRangeList.Values)
		{
			if (sightReference.visibilityState >= VisibilityStates.Visible && (best == null || sightReference.curHeat > best.curHeat))
			{
				best = sightReference;
			}
		}
		SetTarget(best);
		if (_target._sightReference != null)
		{
			GetTargetActualPosition();
			Vector3 heading = CalculateHeadingToTargetPos();
			if (heading != Vector3.zero)
			{
				entity.body.RotateBodyTowardWorldState(Quaternion.LookRotation(heading), rotationSpeed * Time.deltaTime);
			}
		}
		SetNewBehavior();
		UpdateAttackTarget();
	}

	protected virtual void SetTarget(SightReference target)
	{
		_target._sightReference = target;
	}

	/// <summary>
	/// Where to aim: the target's position.
	/// </summary>
	protected virtual void GetTargetActualPosition()
	{
		_targetPos = _target._sightReference.gameObject.transform.position;
	}

	protected Vector3 CalculateHeadingToTargetPos()
	{
		Vector3 heading = _targetPos - entity.body.position;
		heading.y = 0f;
		return heading.normalized;
	}

	/// <summary>
	/// Attacks while the target is visible; entering the attack launches missiles.
	/// </summary>
	protected void SetNewBehavior()
	{
		bool attack = _target._sightReference != null && CustomExtensions.EntityGameObjectExtensions.IsValid(_target._sightReference.gameObject) && _target._sightReference.visibilityState >= VisibilityStates.Visible;
		TurretBehaviorState previous = _behaviorState;
		_behaviorState = attack ? TurretBehaviorState.Attacking : TurretBehaviorState.Idle;
		if (attack && previous != TurretBehaviorState.Attacking)
		{
			LaunchMissiles();
		}
	}

	protected virtual void UpdateAttackTarget()
	{
		if (_behaviorState == TurretBehaviorState.Attacking)
		{
			entity.abilities[0].ActivateAbility();
		}
		else
		{
			entity.abilities[0].DeactivateAbility();
		}
	}

	protected virtual void LaunchMissiles()
	{
		MissileSystemModule missileSystemModule = entity.abilities[0] as MissileSystemModule;
		if (missileSystemModule != null)
		{
			missileSystemModule.FireMissilesNow(new System.Collections.Generic.List<GameObject> { _target._sightReference.gameObject });
		}
	}
}
