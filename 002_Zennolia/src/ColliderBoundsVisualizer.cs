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
	/// One cache slot per ColliderType, indexed by its value. Switching type reuses a collider that
	/// was already found.
	/// </summary>
	private Collider[] _colliderRefs = new Collider[3];

	private Collider _collider
	{
		get
		{
			// GetCollider adds the collider if it is missing, so earlier types' colliders stay on
			// the object.
			if (_colliderRefs[(int)colliderType] == null)
			{
				_colliderRefs[(int)colliderType] = GetCollider();
			}
			return _colliderRefs[(int)colliderType];
		}
	}

	private Collider GetCollider()
	{
		switch (colliderType)
		{
		default:
			return null;
		case ColliderType.Sphere:
		{
			SphereCollider component3 = GetComponent<SphereCollider>();
			if (!component3)
			{
				return base.gameObject.AddComponent<SphereCollider>();
			}
			return component3;
		}
		case ColliderType.Box:
		{
			BoxCollider component2 = GetComponent<BoxCollider>();
			if (!component2)
			{
				return base.gameObject.AddComponent<BoxCollider>();
			}
			return component2;
		}
		case ColliderType.Capsule:
		{
			CapsuleCollider component = GetComponent<CapsuleCollider>();
			if (!component)
			{
				return base.gameObject.AddComponent<CapsuleCollider>();
			}
			return component;
		}
		}
	}

	private void Update()
	{
		if ((bool)_collider)
		{
			DrawBounds(_collider.bounds, Color.green);
			if ((bool)testPoint)
			{
				// Draws a line from the bounds centre to the test point: green when inside, red
				// otherwise.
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

	private static void DrawBounds(Bounds targetBounds, Color debugColor)
	{
		// The bottom face corners in order around the face, so neighbours share an edge. array2
		// holds the top face corners in the same order.
		Vector3[] array = new Vector3[4]
		{
			targetBounds.center + new Vector3(0f - targetBounds.extents.x, 0f - targetBounds.extents.y, targetBounds.extents.z),
			targetBounds.center + new Vector3(targetBounds.extents.x, 0f - targetBounds.extents.y, targetBounds.extents.z),
			targetBounds.center + new Vector3(targetBounds.extents.x, 0f - targetBounds.extents.y, 0f - targetBounds.extents.z),
			targetBounds.center + new Vector3(0f - targetBounds.extents.x, 0f - targetBounds.extents.y, 0f - targetBounds.extents.z)
		};
		Vector3[] array2 = new Vector3[4]
		{
			targetBounds.center + new Vector3(0f - targetBounds.extents.x, targetBounds.extents.y, targetBounds.extents.z),
			targetBounds.center + new Vector3(targetBounds.extents.x, targetBounds.extents.y, targetBounds.extents.z),
			targetBounds.center + new Vector3(targetBounds.extents.x, targetBounds.extents.y, 0f - targetBounds.extents.z),
			targetBounds.center + new Vector3(0f - targetBounds.extents.x, targetBounds.extents.y, 0f - targetBounds.extents.z)
		};
		for (int i = 0; i < 4; i++)
		{
			int num = i + 1;
			// Index 3 wraps to 0 to close the loop.
			if (i == 3)
			{
				num = 0;
			}
			Debug.DrawLine(array[i], array[num], debugColor, 0f, depthTest: true);
		}
		for (int j = 0; j < 4; j++)
		{
			int num2 = j + 1;
			if (j == 3)
			{
				num2 = 0;
			}
			Debug.DrawLine(array2[j], array2[num2], debugColor, 0f, depthTest: true);
		}
		// These vertical edges join matching corners, completing all 12 edges. A duration of 0
		// lasts one frame, so this runs every Update.
		for (int k = 0; k < 4; k++)
		{
			Debug.DrawLine(array[k], array2[k], debugColor, 0f, depthTest: true);
		}
	}
}
