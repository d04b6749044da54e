// Stands in for the Unity engine: colliders, with world bounds from their transform and size. No collision
// detection runs; a run delivers OnCollision*/OnTrigger* by sending the message, as the engine would.
using System;

namespace UnityEngine
{
	public class Collider : Component
	{
		public bool enabled { get; set; } = true;
		public bool isTrigger { get; set; }

		public Rigidbody attachedRigidbody { get { return GetComponentInParent<Rigidbody>(); } }

		/// <summary>The world-space box around the collider.</summary>
		public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }

		public Vector3 ClosestPointOnBounds(Vector3 position)
		{
			Bounds b = bounds;
			Vector3 min = b.min, max = b.max;
			return new Vector3(Mathf.Clamp(position.x, min.x, max.x), Mathf.Clamp(position.y, min.y, max.y), Mathf.Clamp(position.z, min.z, max.z));
		}

		public Vector3 ClosestPoint(Vector3 position) { return ClosestPointOnBounds(position); }

		public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
		{
			hitInfo = default(RaycastHit);
			return enabled && Physics.Hit(this, ray, 0f, maxDistance, ref hitInfo);
		}

		/// <summary>The box around the local box <paramref name="center"/> ± <paramref name="half"/> once transformed.</summary>
		protected Bounds WorldBox(Vector3 center, Vector3 half)
		{
			Bounds b = new Bounds(transform.TransformPoint(center - half), Vector3.zero);
			for (int i = 1; i < 8; i++)
			{
				b.Encapsulate(transform.TransformPoint(center + new Vector3((i & 1) == 0 ? -half.x : half.x, (i & 2) == 0 ? -half.y : half.y, (i & 4) == 0 ? -half.z : half.z)));
			}
			return b;
		}
	}

	public class BoxCollider : Collider
	{
		public Vector3 center { get; set; }
		public Vector3 size { get; set; } = Vector3.one;

		public override Bounds bounds { get { return WorldBox(center, size * 0.5f); } }
	}

	public class SphereCollider : Collider
	{
		public Vector3 center { get; set; }
		public float radius { get; set; } = 0.5f;

		public override Bounds bounds
		{
			get
			{
				Vector3 s = transform.lossyScale;
				float r = radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z)));
				return new Bounds(transform.TransformPoint(center), Vector3.one * (2f * r));
			}
		}
	}

	public class CapsuleCollider : Collider
	{
		public Vector3 center { get; set; }
		public float radius { get; set; } = 0.5f;
		public float height { get; set; } = 2f;
		/// <summary>The axis of the capsule: 0 X, 1 Y, 2 Z.</summary>
		public int direction { get; set; } = 1;

		public override Bounds bounds
		{
			get
			{
				Vector3 half = Vector3.one * radius;
				half[direction] = Mathf.Max(radius, height * 0.5f);
				return WorldBox(center, half);
			}
		}
	}
}
