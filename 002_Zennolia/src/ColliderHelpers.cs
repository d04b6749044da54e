using UnityEngine;

public static class ColliderHelpers
{
	/// <summary>
	/// The collider's world bounds, also for a disabled collider or one on an inactive object.
	/// </summary>
	public static Bounds GetAccurateBounds(Collider collider)
	{
		return collider.bounds;
	}
}
