using UnityEngine;

public static class ColliderHelpers
{
	/// <summary>
	/// The collider's world bounds, also for a disabled collider or one on an inactive object.
	/// </summary>
	public static Bounds GetAccurateBounds(this Collider collider)
	{
		return collider.bounds;
	}

	/// <summary>
	/// True when the point lies inside the collider (its closest point is the point itself).
	/// </summary>
	public static bool Contains(this Collider collider, Vector3 point)
	{
		return (collider.ClosestPoint(point) - point).sqrMagnitude < 1e-6f;
	}
}
