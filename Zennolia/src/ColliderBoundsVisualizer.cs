/*
 * Each frame, draws the world-space bounding box of one of three collider kinds on this GameObject
 * as green debug lines. When a test point is assigned, it also draws a line from the box centre to
 * that point, green if the collider contains the point and red if not. The selected kind indexes a
 * three-slot cache, so each kind is looked up or added once and is reused when the inspector
 * switches back to it. DrawBounds needs only a Bounds and a colour, and draws with zero duration,
 * so the lines last one frame.
 */
using UnityEngine;

public class ColliderBoundsVisualizer : MonoBehaviour
{
	public enum ColliderType
	{
		Sphere,
		Box,
		Capsule
	}

	public ColliderType colliderType;

	public Transform testPoint;

	/// <summary>
	/// One slot per ColliderType, indexed by the enum's integer value (Sphere 0, Box 1, Capsule 2).
	/// A slot stays null until that kind is first requested.
	/// </summary>
	private Collider[] _colliderRefs = new Collider[3];

	private Collider _collider
	{
		get
		{
			// Unity's overloaded == treats a destroyed collider as null, so a removed component is
			// fetched or added again on the next access.
			if (_colliderRefs[(int)colliderType] == null)
			{
				_colliderRefs[(int)colliderType] = GetCollider();
			}
			return _colliderRefs[(int)colliderType];
		}
	}

	/// <summary>
	/// Returns the existing collider of the selected kind, or adds one if none is present. An enum
	/// value outside the three cases returns null, and Update then draws nothing.
	/// </summary>
	private Collider GetCollider()
	{
		switch (colliderType)
		{
		default:
			return null;
		case ColliderType.Sphere:
		{
			SphereCollider sphere = GetComponent<SphereCollider>();
			if (!sphere)
			{
				return base.gameObject.AddComponent<SphereCollider>();
			}
			return sphere;
		}
		case ColliderType.Box:
		{
			BoxCollider box = GetComponent<BoxCollider>();
			if (!box)
			{
				return base.gameObject.AddComponent<BoxCollider>();
			}
			return box;
		}
		case ColliderType.Capsule:
		{
			CapsuleCollider capsule = GetComponent<CapsuleCollider>();
			if (!capsule)
			{
				return base.gameObject.AddComponent<CapsuleCollider>();
			}
			return capsule;
		}
		}
	}

	private void Update()
	{
		if (_collider)
		{
			DrawBounds(_collider.bounds, Color.green);
			if (testPoint)
			{
				if (_collider.Contains(testPoint.position))
				{
					Debug.DrawLine(_collider.bounds.center, testPoint.position, Color.green, 0f, depthTest: true);
				}
				else
				{
					Debug.DrawLine(_collider.bounds.center, testPoint.position, Color.red, 0f, depthTest: true);
				}
			}
		}
	}

	/// <summary>
	/// Builds eight corners from centre ± extents, then draws the four bottom edges, the four top
	/// edges and the four vertical edges that join matching corners. Example: centre (0,0,0) with
	/// extents (1,2,3) puts the bottom corners at y = -2 and the top corners at y = 2.
	/// </summary>
	private static void DrawBounds(Bounds targetBounds, Color debugColor)
	{
		// The bottom face corners in order around the face, so neighbours share an edge. topCorners
		// holds the top face corners in the same order.
		Vector3[] bottomCorners = new Vector3[4]
		{
			targetBounds.center + new Vector3(0f - targetBounds.extents.x, 0f - targetBounds.extents.y, targetBounds.extents.z),
			targetBounds.center + new Vector3(targetBounds.extents.x, 0f - targetBounds.extents.y, targetBounds.extents.z),
			targetBounds.center + new Vector3(targetBounds.extents.x, 0f - targetBounds.extents.y, 0f - targetBounds.extents.z),
			targetBounds.center + new Vector3(0f - targetBounds.extents.x, 0f - targetBounds.extents.y, 0f - targetBounds.extents.z)
		};
		Vector3[] topCorners = new Vector3[4]
		{
			targetBounds.center + new Vector3(0f - targetBounds.extents.x, targetBounds.extents.y, targetBounds.extents.z),
			targetBounds.center + new Vector3(targetBounds.extents.x, targetBounds.extents.y, targetBounds.extents.z),
			targetBounds.center + new Vector3(targetBounds.extents.x, targetBounds.extents.y, 0f - targetBounds.extents.z),
			targetBounds.center + new Vector3(0f - targetBounds.extents.x, targetBounds.extents.y, 0f - targetBounds.extents.z)
		};
		for (int i = 0; i < 4; i++)
		{
			int next = i + 1;
			// Index 3 wraps to 0 to close the face, so the edges run 0-1, 1-2, 2-3 and 3-0.
			if (i == 3)
			{
				next = 0;
			}
			Debug.DrawLine(bottomCorners[i], bottomCorners[next], debugColor, 0f, depthTest: true);
		}
		for (int j = 0; j < 4; j++)
		{
			int next = j + 1;
			if (j == 3)
			{
				next = 0;
			}
			Debug.DrawLine(topCorners[j], topCorners[next], debugColor, 0f, depthTest: true);
		}
		for (int k = 0; k < 4; k++)
		{
			Debug.DrawLine(bottomCorners[k], topCorners[k], debugColor, 0f, depthTest: true);
		}
	}
}
