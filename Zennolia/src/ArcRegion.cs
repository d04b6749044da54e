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
}
