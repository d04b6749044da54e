using UnityEngine;

/// <summary>
/// Marks the region of this object's colliders for the path grid to update, e.g. when a door opens
/// or closes.
/// </summary>
public class CYPathGridUpdate : MonoBehaviour
{
	public void Refresh()
	{
		if (!AstarPath.active)
		{
			return;
		}
		Collider[] colliders = GetComponentsInChildren<Collider>();
		if (colliders.Length == 0)
		{
			return;
		}
		Bounds bounds = colliders[0].bounds;
		for (int i = 1; i < colliders.Length; i++)
		{
			bounds.Encapsulate(colliders[i].bounds);
		}
		AstarPath.active.UpdateGraphs(bounds);
	}
}
