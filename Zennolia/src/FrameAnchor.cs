/*
 * Marks a spot of a given size and spawn weight, drawing an optional editor icon.
 */
using UnityEngine;

public class FrameAnchor : MonoBehaviour
{
	public enum AnchorSize
	{
		Small,
		Medium,
		Large
	}

	public AnchorSize size;
	public bool showGizmo;

	public float spawnChanceMultiplier = 1f;

	private void OnDrawGizmos()
	{
		if (showGizmo)
		{
			Gizmos.DrawIcon(base.transform.position, "icon_FrameAnchor.png", false);
		}
	}
}
