/*
 * Pushes asteroids sideways out of the ship's path while it is boosting. Each physics step casts
 * rays forward from every origin point to find asteroids. The rays reach further the closer the
 * speed is to boost terminal velocity. Hits hidden behind a different obstacle are discarded, and
 * the rest are grouped per root object in a dictionary rebuilt every step. Each object then gets
 * one sideways force, scaled by its nearest hit and by the boost degree.
 */
using UnityEngine;
using System.Collections.Generic;
using CustomExtensions;

public class BeamDeflectorShieldScript : MonoBehaviour 
{
	public float _minDeflectionRange;
	public float _maxDeflectionRange;
	public AnimationCurve _deflectionRangeCurve;

	public float _minDeflectionForce;
	public float _maxDeflectionForce;
	public AnimationCurve _deflectionForceCurve;

	public Transform[] _raycastOriginPoints;

	private Dictionary<GameObject, List<DeflectedObjectInfo>> _deflectedObjects = new Dictionary<GameObject, List<DeflectedObjectInfo>>();
	private RigidShipController _shipController;
	private int _objectsMask;
	private int _obstaclesMask;
	private Transform _deflectionForward;
	private float _currentShipAngle;

	void Start () 
	{
		_shipController = GetComponent<RigidShipController>();
		_objectsMask = 1 << LayerMask.NameToLayer("Asteroids");
		_obstaclesMask = 1 << LayerMask.NameToLayer("Obstacles");

		// A helper transform used only as scratch space to derive a level right vector toward each
		// deflected object.
		_deflectionForward = new GameObject().transform;
		_deflectionForward.parent = transform;
		_deflectionForward.localPosition = Vector3.zero;
	}

	void FixedUpdate () 
	{
		UpdateDeflectorShield();
	}

	private void UpdateDeflectorShield() 
	{
		// Heading in the XZ plane, in degrees, measured from +X toward +Z; compared later against
		// each object's bearing.
		_currentShipAngle = Mathf.Atan2(transform.forward.z, transform.forward.x) * 180.0f / Mathf.PI;

		_deflectedObjects.Clear();

		// Calculate boost degree
		float currentSpeed = GetComponent<Rigidbody>().velocity.magnitude;
		float maxBoostVelocity = _shipController.boostTerminalVelocity;
		float maxStandardVelocity = _shipController.thrustTerminalVelocity;
		// Example: thrust limit 10, boost limit 20, speed 15 gives 0.5; at or below 10 it is 0, so
		// no force is applied.
		float boostDegree = Mathf.Clamp01((currentSpeed - maxStandardVelocity) / (maxBoostVelocity - maxStandardVelocity));

		float deflectorRangeLimit = _minDeflectionRange + (_maxDeflectionRange - _minDeflectionRange) * _deflectionRangeCurve.Evaluate(boostDegree);

		foreach(Transform originPoint in _raycastOriginPoints) 
		{
			// Rays start at y = 0 regardless of the origin point's height.
			Vector3 originNoHeight = originPoint.position - new Vector3(0.0f, originPoint.position.y, 0.0f);
			RaycastFromOrigin(deflectorRangeLimit, originNoHeight, boostDegree);
		}

		foreach(KeyValuePair<GameObject, List<DeflectedObjectInfo>> deflectedPair in _deflectedObjects)
		{
			DeflectObject(deflectedPair.Key, deflectedPair.Value, deflectorRangeLimit, boostDegree);
		}
	}

	private struct DeflectedObjectInfo 
	{
		public Vector3 _origin;
		public Vector3 _point;
	}

	private void RaycastFromOrigin(float deflectorRangeLimit, Vector3 originPoint, float boostDegree) 
	{
		RaycastHit[] hits = Physics.RaycastAll(new Ray() {origin = originPoint, direction = transform.forward}, deflectorRangeLimit, _objectsMask);

		for (int i = 0; i < hits.Length; i++)
		{
			GameObject hittedEntity = hits[i].transform.GetRootParent().gameObject;

			RaycastHit backRaycastHit;

			// Casts toward the asteroid hit against the obstacle layer; if the nearest obstacle
			// belongs to another root object, the asteroid is considered blocked.
			if (Physics.Raycast(new Ray()
				{
					origin = originPoint, direction = (hits[i].point - originPoint)
				}, out backRaycastHit, (hits[i].point - originPoint).magnitude, _obstaclesMask))
			{
				if (backRaycastHit.transform.GetRootParent().gameObject != hittedEntity)
				{
					continue;
				}
			}

			DeflectedObjectInfo info;
			info._origin = originPoint;
			info._point = hits[i].point;

			// Several origin points can hit the same object, so hits are collected in one list per
			// root.
			if (!_deflectedObjects.ContainsKey(hittedEntity)) 
			{
				_deflectedObjects.Add(hittedEntity, new List<DeflectedObjectInfo>());
			}

			_deflectedObjects[hittedEntity].Add(info);
		}
	}

	private void DeflectObject(GameObject deflectedObject, List<DeflectedObjectInfo> deflectionInfos, float maxDistance, float boostDegree) 
	{
		float? minDistance = null;
		Vector3 deflectionDirection = Vector3.zero;

		// Only the shortest hit updates the direction; ties keep the earlier one. Lists are never
		// empty, so minDistance always gets a value.
		foreach(DeflectedObjectInfo info in deflectionInfos) 
		{
			float currDistance = (info._point - info._origin).magnitude;

			if (minDistance.HasValue && currDistance >= minDistance) 
			{
				continue;
			}

			minDistance = currDistance;

			// Calculate deflector direction
			_deflectionForward.position = transform.position;
			_deflectionForward.forward = deflectedObject.transform.position - transform.position;

			Vector3 impactForwardVector = _deflectionForward.forward;

			// Forcing world up and then restoring forward keeps the helper's right vector
			// horizontal and perpendicular to the ship-to-object line.
			_deflectionForward.up = Vector3.up;

			_deflectionForward.forward = impactForwardVector;

			float impactShipAngle = Mathf.Atan2(impactForwardVector.z, impactForwardVector.x) * 180.0f / Mathf.PI;

			// A negative delta means the object lies clockwise of the heading, so it is pushed
			// further that way, away from the ship's line of travel.
			deflectionDirection = _deflectionForward.right * (Mathf.DeltaAngle(_currentShipAngle, impactShipAngle) < 0.0f ? 1 : -1);
		}

		// Closer hits evaluate the curve nearer 1. Example: min 1, max 5, linear curve, hit at
		// half range, boost 0.5 gives 3 × 100 × 0.5 = 150.
		float deflectionForce = (_minDeflectionForce + (_maxDeflectionForce - _minDeflectionForce) * _deflectionForceCurve.Evaluate(1 - Mathf.Clamp01(minDistance.Value / maxDistance))) * 100.0f * boostDegree;

		deflectedObject.GetComponent<Rigidbody>().AddForce(deflectionDirection.normalized * deflectionForce, ForceMode.Force);

		Debug.DrawLine(transform.position, deflectedObject.transform.position, Color.yellow, 0.0f, true);
		// The red line shows the displacement direction scaled by one physics step of force.
		Debug.DrawLine(deflectedObject.transform.position, deflectedObject.transform.position + deflectionDirection.normalized * (deflectionForce * Time.fixedDeltaTime), Color.red, 0.0f, true);
	}
}
