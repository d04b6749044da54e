using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The AI's movement controller: it turns move, keep-distance and facing orders into control
/// inputs on the ship's game interface, steering clear of nearby ships that are not exceptions.
/// </summary>
public class CYMover : MonoBehaviour
{
	public enum WaitMovesEnum : byte { none, away, toward }
	public enum DirectionEnum : byte { Forward, Backward, Left, Right }

	/// <summary>
	/// Collision avoidance: ships of the squad moving together are exceptions; urgent mode keeps
	/// only a tight margin.
	/// </summary>
	public class Avoidance
	{
		public bool UrgentMode;
		private readonly List<ShipAIBase> _exceptions = new List<ShipAIBase>();

		public void AddException(ShipAIBase ship) { if (!_exceptions.Contains(ship)) _exceptions.Add(ship); }
		public void RemoveException(ShipAIBase ship) { _exceptions.Remove(ship); }
		public void AddExceptions(List<ShipAIBase> ships) { foreach (ShipAIBase s in ships) AddException(s); }
		public void RemoveExceptions(List<ShipAIBase> ships) { foreach (ShipAIBase s in ships) RemoveException(s); }
		public bool IsException(ShipAIBase ship) { return _exceptions.Contains(ship); }
	}

	public float RotateSpeed = 1f;
	public WaitMovesEnum WaitingMoveMode;
	public Transform WaitingMoveObject;
	public CYShipData SHIPDATA;
	public bool TargetReached;
	public bool VerticalAvoidance;
	public float ArriveRange = 3f, ReportRange = 12f, AvoidRange = 6f;
	public readonly Avoidance CA = new Avoidance();

	private CYGameInterface _cy;
	private ShipAIBase _ship;
	private float _planeY;

	void Awake()
	{
		_cy = GetComponent<CYGameInterface>();
		_ship = GetComponent<ShipAIBase>();
		_planeY = transform.position.y;
	}

	private float SpeedScale { get { return SHIPDATA == null ? 1f : SHIPDATA.SpeedScale; } }

	/// <summary>
	/// Counts the current move as done.
	/// </summary>
	public void ArriveEarly()
	{
		TargetReached = true;
	}

	public void Reset(bool stop)
	{
		TargetReached = false;
		if (stop)
			_cy.Reset();
	}

	/// <summary>
	/// Moves to the ship reported to; with none left there is nothing to reach.
	/// </summary>
	public void MoveToReport(Transform target, float speed, float brake)
	{
		TargetReached = false;
		if (target != null)
			Move(target.position, speed, brake, false, ReportRange);
	}

	public void MoveTo(Vector3 destination, float speed, float brake, bool coast = false)
	{
		Move(destination, speed, brake, coast, ArriveRange);
	}

	private void Move(Vector3 destination, float speed, float brake, bool coast, float arrive)
	{
		Vector3 delta = destination - transform.position;
		delta.y = 0f;
		float dist = delta.magnitude;
		TargetReached = dist <= arrive;
		if (TargetReached)
		{
			if (!coast)
				StopMoving(brake);
			return;
		}
		Vector3 dir = Avoid(delta / dist);
		RotateTo(dir);
		// Thrust and strafe share the way, so the ship can move while it faces elsewhere; it
		// slows down on the last stretch.
		Vector3 local = transform.InverseTransformDirection(dir) * speed * SpeedScale * (coast ? 1f : Mathf.Clamp01(dist / (arrive * 4f)));
		_cy.Thrust(local.z);
		_cy.Strafe(local.x);
		if (!coast && dist < arrive * 4f)
			_cy.Brake(brake * (1f - dist / (arrive * 4f)));
	}

	/// <summary>
	/// Steers away from ships in the way that are not exceptions.
	/// </summary>
	private Vector3 Avoid(Vector3 dir)
	{
		float range = CA.UrgentMode ? AvoidRange * 0.5f : AvoidRange;
		Vector3 push = Vector3.zero;
		foreach (ShipAIBase other in FindObjectsOfType<ShipAIBase>())
		{
			if (other == _ship || other == null || CA.IsException(other))
				continue;
			Vector3 away = transform.position - other.transform.position;
			away.y = 0f;
			float d = away.magnitude;
			if (d > 0.01f && d < range)
				push += away / d * (1f - d / range);
		}
		return push == Vector3.zero ? dir : (dir + push).normalized;
	}

	public void TryBoost(float space, bool checkSpace)
	{
		if (_cy.BoostAvailable && (!checkSpace || _ship == null || _ship.LOS.HaveSpace(transform.position, transform.forward, space, 0f)))
			_cy.Boost(true);
	}

	public void StopMoving(float brake)
	{
		_cy.Thrust(0f);
		_cy.Strafe(0f);
		_cy.Brake(brake);
	}

	public void RotateTo(Vector3 direction)
	{
		if (direction != Vector3.zero)
			_cy.Rotate(direction.normalized * RotateSpeed);
	}

	public void Thrust(float value) { _cy.Thrust(value); }
	public void Strafe(float value) { _cy.Strafe(value); }

	/// <summary>
	/// Brings the ship back to the height it started at.
	/// </summary>
	public void CheckElevation(bool now)
	{
		Vector3 p = transform.position;
		if (Mathf.Abs(p.y - _planeY) > 0.01f)
			transform.position = new Vector3(p.x, now ? _planeY : Mathf.Lerp(p.y, _planeY, 0.1f), p.z);
	}

	public void KeepDistance(Transform target, float min, float max, float speed, float brake)
	{
		KeepDistance(target.position, min, max, speed, brake);
	}

	/// <summary>
	/// Faces the point and backs off inside min, closes in beyond max, and holds between.
	/// </summary>
	public void KeepDistance(Vector3 target, float min, float max, float speed, float brake)
	{
		Vector3 delta = target - transform.position;
		delta.y = 0f;
		float dist = delta.magnitude;
		RotateTo(delta);
		if (dist < min)
			_cy.Thrust(-speed * SpeedScale);
		else if (dist > max)
			_cy.Thrust(speed * SpeedScale);
		else
			StopMoving(brake);
		TargetReached = dist >= min && dist <= max;
	}

	/// <summary>
	/// Where the target will be when a shot fired now reaches it.
	/// </summary>
	public Vector3 PredictForShooting(Transform target, object entity)
	{
		float muzzle = _cy.GetMuzzleVelocity(0);
		if (muzzle <= 0f)
			return target.position;
		return target.position + _cy.GetVelocity(target, entity) * (Vector3.Distance(transform.position, target.position) / muzzle);
	}

	/// <summary>
	/// Turns so that the given side of the ship faces the position.
	/// </summary>
	public void LookAtPosition(Vector3 position, DirectionEnum side)
	{
		Vector3 dir = position - transform.position;
		switch (side)
		{
			case DirectionEnum.Backward: dir = -dir; break;
			case DirectionEnum.Left: dir = dir.RotateCW90(); break;
			case DirectionEnum.Right: dir = dir.RotateCCW90(); break;
		}
		RotateTo(dir);
	}
}
