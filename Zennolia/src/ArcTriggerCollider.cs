using UnityEngine;

/// <summary>
/// A trigger shaped as an arc region (a sensor's view cone on the ground plane).
/// </summary>
public class ArcTriggerCollider : MonoBehaviour
{
	public ArcRegion arcRegion = new ArcRegion();

	private void Awake()
	{
		arcRegion.owner = transform;
	}
}
