using UnityEngine;

/// <summary>
/// An axis-aligned box in the space of a root transform (the rotating camera rig), or in world
/// space when the root is null.
/// </summary>
public struct LocalSpaceBounds
{
	public Transform localSpaceRoot;
	public Bounds localBounds;

	public LocalSpaceBounds(Transform root)
	{
		localSpaceRoot = root;
		localBounds = new Bounds(Vector3.zero, Vector3.zero);
	}

	/// <summary>
	/// A box of the given local size around a world point.
	/// </summary>
	public LocalSpaceBounds(Transform root, Vector3 worldCenter, Vector3 size)
	{
		localSpaceRoot = root;
		localBounds = new Bounds(root ? root.InverseTransformPoint(worldCenter) : worldCenter, size);
	}

	public void Reset(Transform root)
	{
		localSpaceRoot = root;
		localBounds = new Bounds(Vector3.zero, Vector3.zero);
	}

	public void SetMinMax(Vector3 min, Vector3 max)
	{
		localBounds.SetMinMax(min, max);
	}

	public void Encapsulate(LocalSpaceBounds other)
	{
		localBounds.Encapsulate(other.localBounds);
	}

	public Vector3 worldCenter
	{
		get { return localSpaceRoot ? localSpaceRoot.TransformPoint(localBounds.center) : localBounds.center; }
		set { localBounds.center = localSpaceRoot ? localSpaceRoot.InverseTransformPoint(value) : value; }
	}

	public Vector3 localCenter
	{
		get { return localBounds.center; }
		set { localBounds.center = value; }
	}

	public Vector3 localMin
	{
		get { return localBounds.min; }
	}

	public Vector3 localMax
	{
		get { return localBounds.max; }
	}

	public Vector3 localSize
	{
		get { return localBounds.size; }
	}

	/// <summary>
	/// The world-space box around the eight corners of the local box.
	/// </summary>
	public Bounds worldBounds
	{
		get
		{
			if (!localSpaceRoot) return localBounds;
			Vector3 min = localBounds.min;
			Vector3 max = localBounds.max;
			Bounds result = new Bounds(localSpaceRoot.TransformPoint(min), Vector3.zero);
			for (int i = 1; i < 8; i++)
			{
				Vector3 corner = new Vector3((i & 1) != 0 ? max.x : min.x, (i & 2) != 0 ? max.y : min.y, (i & 4) != 0 ? max.z : min.z);
				result.Encapsulate(localSpaceRoot.TransformPoint(corner));
			}
			return result;
		}
	}
}
