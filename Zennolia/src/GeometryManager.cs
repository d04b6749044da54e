using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Gives the outline of an obstacle on the ground plane, in its local space: the corners of its
/// box collider, counter-clockwise seen from above. Outlines are cached per object; an object
/// with no box collider has none.
/// </summary>
public class GeometryManager : MonoBehaviour
{
	readonly Dictionary<GameObject, List<Vector3>> _shapes = new Dictionary<GameObject, List<Vector3>>();

	public List<Vector3> GetShape(GameObject obj)
	{
		List<Vector3> shape;
		if (!_shapes.TryGetValue(obj, out shape))
		{
			BoxCollider box = obj.GetComponent<BoxCollider>();
			if (box != null)
			{
				Vector3 c = box.center;
				Vector3 e = box.size * 0.5f;
				shape = new List<Vector3>
				{
					new Vector3(c.x - e.x, 0f, c.z - e.z),
					new Vector3(c.x + e.x, 0f, c.z - e.z),
					new Vector3(c.x + e.x, 0f, c.z + e.z),
					new Vector3(c.x - e.x, 0f, c.z + e.z)
				};
			}
			_shapes[obj] = shape;
		}
		return shape;
	}
}
