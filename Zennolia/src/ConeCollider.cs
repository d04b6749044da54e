using UnityEngine;

/// <summary>
/// A cone-shaped trigger reaching coneLength along its forward.
/// </summary>
public class ConeCollider : MonoBehaviour
{
	public float coneLength = 20f;
}
