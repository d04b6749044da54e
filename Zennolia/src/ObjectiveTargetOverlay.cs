using UnityEngine;

/// <summary>
/// The HUD marker over an entity that is a mission objective; it follows the entity.
/// </summary>
public class ObjectiveTargetOverlay : MonoBehaviour
{
	public Transform target;
	public Vector3 offset;

	private void LateUpdate()
	{
		if (target) transform.position = target.position + offset;
	}
}
