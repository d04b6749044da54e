// Stands in for the Unity engine: Physics queries (answered against the colliders' world bounds), gravity, ignore
// tables, RaycastHit, and Collision/ContactPoint, which a run builds to deliver OnCollision* as the engine would.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Physics
	{
		public const int IgnoreRaycastLayer = 4;
		public const int DefaultRaycastLayers = -5;
		public const int AllLayers = -1;

		static readonly HashSet<(Collider, Collider)> _ignored = new HashSet<(Collider, Collider)>();
		static readonly int[] _ignoredLayers = new int[32];

		public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);
		public static bool queriesHitTriggers { get; set; } = true;

		internal static void Reset()
		{
			gravity = new Vector3(0f, -9.81f, 0f);
			queriesHitTriggers = true;
			_ignored.Clear();
			Array.Clear(_ignoredLayers, 0, 32);
		}

		static List<Collider> Colliders(int layerMask, QueryTriggerInteraction query)
		{
			bool triggers = query == QueryTriggerInteraction.Collide || query == QueryTriggerInteraction.UseGlobal && queriesHitTriggers;
			var found = new List<Collider>();
			foreach (GameObject root in GameObject._roots)
			{
				foreach (Collider c in root.GetComponentsInChildren<Collider>())
				{
					if (c.enabled && (layerMask & (1 << c.gameObject.layer)) != 0 && (triggers || !c.isTrigger))
					{
						found.Add(c);
					}
				}
			}
			return found;
		}

		/// <summary>Ray (swept by <paramref name="radius"/>) against the collider's world bounds.</summary>
		internal static bool Hit(Collider c, Ray ray, float radius, float maxDistance, ref RaycastHit hit)
		{
			// Unlike Unity, which tests each collider's real shape, only its axis-aligned world
			// bounds are tested here, so spheres, capsules and meshes are hit on their box; a
			// sphere cast widens the box by the radius on every axis, giving square edges rather
			// than a rounded sweep.
			Bounds b = c.bounds;
			Vector3 min = b.min - Vector3.one * radius, max = b.max + Vector3.one * radius;
			Vector3 o = ray.origin, d = ray.direction;
			float near = 0f, far = maxDistance;
			int axis = -1;
			for (int i = 0; i < 3; i++)
			{
				if (Mathf.Abs(d[i]) < 1e-8f)
				{
					if (o[i] < min[i] || o[i] > max[i])
					{
						return false;
					}
					continue;
				}
				float t1 = (min[i] - o[i]) / d[i], t2 = (max[i] - o[i]) / d[i];
				if (t1 > t2)
				{
					float swap = t1;
					t1 = t2;
					t2 = swap;
				}
				if (t1 > near)
				{
					near = t1;
					axis = i;
				}
				far = Mathf.Min(far, t2);
				if (near > far)
				{
					return false;
				}
			}
			if (axis < 0)
			{
				// As in Unity, a ray that starts inside a collider does not hit it.
				return false;
			}
			// The normal is always a box face along one axis, and for a sphere cast the point is
			// the swept centre on the widened box, whereas Unity reports a point on the collider's
			// surface.
			Vector3 normal = Vector3.zero;
			normal[axis] = d[axis] > 0f ? -1f : 1f;
			hit = new RaycastHit { point = ray.GetPoint(near), normal = normal, distance = near, collider = c };
			return true;
		}

		static RaycastHit[] Cast(Ray ray, float radius, float maxDistance, int layerMask, QueryTriggerInteraction query)
		{
			var hits = new List<RaycastHit>();
			foreach (Collider c in Colliders(layerMask, query))
			{
				RaycastHit hit = default(RaycastHit);
				if (Hit(c, ray, radius, maxDistance, ref hit))
				{
					hits.Add(hit);
				}
			}
			return hits.ToArray();
		}

		static bool Nearest(RaycastHit[] hits, out RaycastHit hitInfo)
		{
			hitInfo = default(RaycastHit);
			foreach (RaycastHit hit in hits)
			{
				if (hitInfo.collider == null || hit.distance < hitInfo.distance)
				{
					hitInfo = hit;
				}
			}
			return hits.Length > 0;
		}

		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			return Nearest(Cast(ray, 0f, maxDistance, layerMask, queryTriggerInteraction), out hitInfo);
		}

		public static bool Raycast(Ray ray, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			return Cast(ray, 0f, maxDistance, layerMask, queryTriggerInteraction).Length > 0;
		}

		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			return Raycast(new Ray(origin, direction), out hitInfo, maxDistance, layerMask, queryTriggerInteraction);
		}

		public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			return Raycast(new Ray(origin, direction), maxDistance, layerMask, queryTriggerInteraction);
		}

		public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			return Cast(ray, 0f, maxDistance, layerMask, queryTriggerInteraction);
		}

		public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			return Cast(new Ray(origin, direction), 0f, maxDistance, layerMask, queryTriggerInteraction);
		}

		public static bool SphereCast(Ray ray, float radius, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			return Nearest(Cast(ray, radius, maxDistance, layerMask, queryTriggerInteraction), out hitInfo);
		}

		public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			return SphereCast(new Ray(origin, direction), radius, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);
		}

		public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
		{
			// Like the casts, this measures to the bounds box rather than the collider's shape,
			// unlike Unity, so the corners of a sphere collider's box count as inside.
			return Colliders(layerMask, queryTriggerInteraction).FindAll(c => (c.ClosestPointOnBounds(position) - position).sqrMagnitude <= radius * radius).ToArray();
		}

		public static void IgnoreCollision(Collider collider1, Collider collider2, bool ignore = true)
		{
			if (ignore)
			{
				_ignored.Add((collider1, collider2));
				_ignored.Add((collider2, collider1));
			}
			else
			{
				_ignored.Remove((collider1, collider2));
				_ignored.Remove((collider2, collider1));
			}
		}

		public static bool GetIgnoreCollision(Collider collider1, Collider collider2) { return _ignored.Contains((collider1, collider2)); }

		public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true)
		{
			if (ignore)
			{
				_ignoredLayers[layer1] |= 1 << layer2;
				_ignoredLayers[layer2] |= 1 << layer1;
			}
			else
			{
				_ignoredLayers[layer1] &= ~(1 << layer2);
				_ignoredLayers[layer2] &= ~(1 << layer1);
			}
		}

		public static bool GetIgnoreLayerCollision(int layer1, int layer2) { return (_ignoredLayers[layer1] & (1 << layer2)) != 0; }
	}

	public enum QueryTriggerInteraction
	{
		UseGlobal,
		Ignore,
		Collide
	}

	public struct RaycastHit
	{
		public Vector3 point { get; set; }
		public Vector3 normal { get; set; }
		public float distance { get; set; }
		public Collider collider { get; set; }
		public Transform transform { get { return collider != null ? collider.transform : null; } }
		public Rigidbody rigidbody { get { return collider != null ? collider.attachedRigidbody : null; } }
	}

	public struct ContactPoint
	{
		public ContactPoint(Vector3 point, Vector3 normal, Collider thisCollider, Collider otherCollider)
		{
			this.point = point;
			this.normal = normal;
			this.thisCollider = thisCollider;
			this.otherCollider = otherCollider;
		}

		public Vector3 point { get; }
		public Vector3 normal { get; }
		public Collider thisCollider { get; }
		public Collider otherCollider { get; }
		/// <summary>
		/// Always 0 here; Unity gives the real distance between the shapes at this contact.
		/// </summary>
		public float separation { get { return 0f; } }
	}

	/// <summary>What OnCollision* receives: <see cref="collider"/> is the other collider.</summary>
	public class Collision
	{
		public Collider collider { get; set; }
		public ContactPoint[] contacts { get; set; } = new ContactPoint[0];
		public Vector3 relativeVelocity { get; set; }
		public Vector3 impulse { get; set; }
		public GameObject gameObject { get { return collider != null ? collider.gameObject : null; } }
		public Transform transform { get { return collider != null ? collider.transform : null; } }
		public Rigidbody rigidbody { get { return collider != null ? collider.attachedRigidbody : null; } }
		public int contactCount { get { return contacts.Length; } }
		public ContactPoint GetContact(int index) { return contacts[index]; }
	}
}
