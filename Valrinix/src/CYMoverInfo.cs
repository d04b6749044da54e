using UnityEngine;

/// <summary>
/// Collision info of a moving object: its area is also kept as four local corners (front right,
/// back right, back left, front left) that turn with the mover.
/// </summary>
public class CYMoverInfo : CYCollisionInfo
{
	public Vector3[] corners = new Vector3[4];

	protected override void SetCorners(float extentx, float extentz, float offsetx, float offsetz)
	{
		corners[0] = new Vector3(offsetx + extentx, 0f, offsetz + extentz);
		corners[1] = new Vector3(offsetx + extentx, 0f, offsetz - extentz);
		corners[2] = new Vector3(offsetx - extentx, 0f, offsetz - extentz);
		corners[3] = new Vector3(offsetx - extentx, 0f, offsetz + extentz);
	}
}
