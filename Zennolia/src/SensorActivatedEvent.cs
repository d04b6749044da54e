using UnityEngine;

/// <summary>
/// A trigger that flies with a projectile: sensors that touch it learn who fired the shot and from
/// where it came.
/// </summary>
public class SensorActivatedEvent : MonoBehaviour
{
	public GameObject source;
	public Transform follow;
	public Vector3 incomingDirection;

	public void Initialize(GameObject source, Transform follow, Vector3 incomingDirection)
	{
		this.source = source;
		this.follow = follow;
		this.incomingDirection = incomingDirection;
	}

	private void LateUpdate()
	{
		if (follow) transform.position = follow.position;
	}
}
