using UnityEngine;

/// <summary>
/// What line-of-sight casts find.
/// </summary>
public class LoSObjectsCollection
{
	/// <summary>
	/// The collider a sight line reached, and where; closestCollider is null when nothing was.
	/// </summary>
	public struct IntersectionInfo
	{
		public Collider closestCollider;
		public Vector3 intersectionPoint;
	}
}
