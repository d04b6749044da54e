using UnityEngine;

/// <summary>
/// A pie slice on the ground plane: an angle around the owner's forward out to a length.
/// </summary>
[System.Serializable]
public class ArcRegion
{
	public float angle = 90f;
	public float distance = 10f;
	public Transform owner;

	/// <summary>
	/// The length in world units, with the owner's scale.
	/// </summary>
	public float lengthActual
	{
		get { return owner ? distance * owner.lossyScale.z : distance; }
	}

	public bool Contains(Vector3 point)
	{
		Vector3 origin = owner ? owner.position : Vector3.zero;
		Vector3 forward = owner ? owner.forward : Vector3.forward;
		Vector3 offset = point - origin;
		offset.y = 0f;
		forward.y = 0f;
		return offset.magnitude <= lengthActual && Vector3.Angle(forward, offset) <= angle * 0.5f;
	}
}
