// Stands in for the Unity engine: Rigidbody, moving its transform by its velocity and angular velocity in the fixed step
// (gravity, forces, drag and constraints; no collisions).
using System;

namespace UnityEngine
{
	public class Rigidbody : Component
	{
		Vector3 _velocity, _angularVelocity, _deltaV, _deltaW;
		Vector3? _movePosition;
		Quaternion? _moveRotation;
		/// <summary>
		/// Set only by Sleep(); this stub never puts a body to sleep by itself, unlike Unity, which
		/// sleeps a body whose motion stays below its sleep threshold.
		/// </summary>
		bool _sleeping;

		public float mass { get; set; } = 1f;
		public float drag { get; set; }
		public float angularDrag { get; set; } = 0.05f;
		public bool isKinematic { get; set; }
		public bool useGravity { get; set; } = true;
		public bool detectCollisions { get; set; } = true;
		public float maxAngularVelocity { get; set; } = 7f;
		/// <summary>
		/// Defaults to zero, the transform's origin, unless set; Unity works out the centre of mass
		/// from the attached colliders when it is not set from code.
		/// </summary>
		public Vector3 centerOfMass { get; set; }
		public RigidbodyConstraints constraints { get; set; }
		/// <summary>
		/// Held but never read by Simulate, so it changes nothing here; in Unity it controls how
		/// the body's motion is smoothed or extrapolated between physics steps.
		/// </summary>
		public RigidbodyInterpolation interpolation { get; set; }
		public CollisionDetectionMode collisionDetectionMode { get; set; }

		public Vector3 velocity
		{
			get { return _velocity; }
			set { _velocity = value; _sleeping = false; }
		}

		public Vector3 angularVelocity
		{
			get { return _angularVelocity; }
			set { _angularVelocity = value; _sleeping = false; }
		}

		public Vector3 position
		{
			get { return transform.position; }
			set { transform.position = value; }
		}

		public Quaternion rotation
		{
			get { return transform.rotation; }
			set { transform.rotation = value; }
		}

		public Vector3 worldCenterOfMass { get { return transform.TransformPoint(centerOfMass); } }

		static Vector3 Change(Vector3 amount, ForceMode mode, float mass)
		{
			switch (mode)
			{
				case ForceMode.Force:
					return amount * (Time.fixedDeltaTime / mass);
				case ForceMode.Acceleration:
					return amount * Time.fixedDeltaTime;
				case ForceMode.Impulse:
					return amount / mass;
				default:
					return amount;
			}
		}

		public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
		{
			_deltaV += Change(force, mode, mass);
			_sleeping = false;
		}

		public void AddForce(float x, float y, float z, ForceMode mode = ForceMode.Force) { AddForce(new Vector3(x, y, z), mode); }

		public void AddRelativeForce(Vector3 force, ForceMode mode = ForceMode.Force) { AddForce(transform.TransformDirection(force), mode); }

		public void AddTorque(Vector3 torque, ForceMode mode = ForceMode.Force)
		{
			// Torque is divided by mass here, not by the inertia tensor that Unity uses, so the
			// angular change ignores the body's shape and size.
			_deltaW += Change(torque, mode, mass);
			_sleeping = false;
		}

		public void AddTorque(float x, float y, float z, ForceMode mode = ForceMode.Force) { AddTorque(new Vector3(x, y, z), mode); }

		public void AddRelativeTorque(Vector3 torque, ForceMode mode = ForceMode.Force) { AddTorque(transform.TransformDirection(torque), mode); }

		public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode = ForceMode.Force)
		{
			AddForce(force, mode);
			AddTorque(Vector3.Cross(position - worldCenterOfMass, force), mode);
		}

		public void MovePosition(Vector3 position) { _movePosition = position; }

		public void MoveRotation(Quaternion rot) { _moveRotation = rot; }

		public void Sleep()
		{
			_sleeping = true;
			_velocity = _angularVelocity = Vector3.zero;
		}

		public void WakeUp() { _sleeping = false; }

		public bool IsSleeping() { return _sleeping; }

		/// <summary>One fixed step of motion.</summary>
		internal void Simulate(float dt)
		{
			if (!isKinematic && !_sleeping)
			{
				if (useGravity)
				{
					_velocity += Physics.gravity * dt;
				}
				_velocity = (_velocity + _deltaV) * Mathf.Clamp01(1f - drag * dt);
				_angularVelocity = (_angularVelocity + _deltaW) * Mathf.Clamp01(1f - angularDrag * dt);
				_velocity = Freeze(_velocity, RigidbodyConstraints.FreezePositionX, RigidbodyConstraints.FreezePositionY, RigidbodyConstraints.FreezePositionZ);
				_angularVelocity = Freeze(_angularVelocity, RigidbodyConstraints.FreezeRotationX, RigidbodyConstraints.FreezeRotationY, RigidbodyConstraints.FreezeRotationZ);
				if (_angularVelocity.magnitude > maxAngularVelocity)
				{
					_angularVelocity = _angularVelocity.normalized * maxAngularVelocity;
				}
				Transform t = transform;
				t.position += _velocity * dt;
				if (_angularVelocity != Vector3.zero)
				{
					t.rotation = Quaternion.AngleAxis(_angularVelocity.magnitude * Mathf.Rad2Deg * dt, _angularVelocity.normalized) * t.rotation;
				}
			}
			_deltaV = _deltaW = Vector3.zero;
			if (_movePosition.HasValue)
			{
				transform.position = _movePosition.Value;
			}
			if (_moveRotation.HasValue)
			{
				transform.rotation = _moveRotation.Value;
			}
			_movePosition = null;
			_moveRotation = null;
		}

		Vector3 Freeze(Vector3 v, RigidbodyConstraints x, RigidbodyConstraints y, RigidbodyConstraints z)
		{
			return new Vector3((constraints & x) != 0 ? 0f : v.x, (constraints & y) != 0 ? 0f : v.y, (constraints & z) != 0 ? 0f : v.z);
		}
	}

	public enum ForceMode
	{
		Force = 0,
		Impulse = 1,
		VelocityChange = 2,
		Acceleration = 5
	}

	[Flags]
	public enum RigidbodyConstraints
	{
		None = 0,
		FreezePositionX = 2,
		FreezePositionY = 4,
		FreezePositionZ = 8,
		FreezeRotationX = 16,
		FreezeRotationY = 32,
		FreezeRotationZ = 64,
		FreezePosition = 14,
		FreezeRotation = 112,
		FreezeAll = 126
	}

	public enum RigidbodyInterpolation
	{
		None,
		Interpolate,
		Extrapolate
	}

	public enum CollisionDetectionMode
	{
		Discrete,
		Continuous,
		ContinuousDynamic,
		ContinuousSpeculative
	}
}
