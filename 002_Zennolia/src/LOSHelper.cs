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
