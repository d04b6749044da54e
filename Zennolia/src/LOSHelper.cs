using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Line-of-sight helpers: a collider can be hidden from sight rays or made a sight target by
/// moving it to another layer for a while.
/// </summary>
public static class LOSHelper
{
	public enum RaycastMode
	{
		Normal,
		Hide,
		Target
	}

	/// <summary>
	/// A collider moved to the layer of a raycast mode; RestoreLayer puts it back.
	/// </summary>
	public class RaycastCollider
	{
		public Collider collider;
		private int _originalLayer;

		public static RaycastCollider New(Collider collider, RaycastMode mode)
		{
			RaycastCollider raycastCollider = new RaycastCollider();
			raycastCollider.collider = collider;
			raycastCollider._originalLayer = collider.gameObject.layer;
			collider.gameObject.layer = GetLayer(mode, raycastCollider._originalLayer);
			return raycastCollider;
		}

		public void RestoreLayer()
		{
			if (collider) collider.gameObject.layer = _originalLayer;
		}
	}

	/// <summary>
	/// Casts from the origin along the direction (its length is the reach) and returns the first
	/// collider of the target it meets, with the point; an empty result when a collider on the
	/// blocking mask comes first or the target is out of reach. Ignored colliders never block.
	/// </summary>
	public static LoSObjectsCollection.IntersectionInfo GetDistanceToTarget(Vector3 origin, GameObject target, Vector3 direction, int blockingMask, List<Collider> ignoredColliders = null)
	{
		RaycastHit[] hits = Physics.RaycastAll(origin, direction.normalized, direction.magnitude);
		System.Array.Sort(hits, (a, b) => a.distance.CompareTo(b.distance));
		foreach (RaycastHit hit in hits)
		{
			if (hit.collider.transform.IsChildOf(target.transform))
			{
				return new LoSObjectsCollection.IntersectionInfo { closestCollider = hit.collider, intersectionPoint = hit.point };
			}
			if ((blockingMask & (1 << hit.collider.gameObject.layer)) != 0 && (ignoredColliders == null || !ignoredColliders.Contains(hit.collider)))
			{
				break;
			}
		}
		return new LoSObjectsCollection.IntersectionInfo();
	}

	public static int GetLayer(RaycastMode mode, int normalLayer)
	{
		switch (mode)
		{
			case RaycastMode.Hide:
				return LayerMask.NameToLayer("Ignore Raycast");
			case RaycastMode.Target:
				return LayerMask.NameToLayer("RaycastTarget");
			default:
				return normalLayer;
		}
	}
}
