using UnityEngine;

/// <summary>
/// One corner of the camera's boundary line, linked to its neighbours in its segment.
/// </summary>
public class CameraBoundaryPoint
{
	public Vector3 point;
	public CameraBoundaryPoint prevPoint;
	public CameraBoundaryPoint nextPoint;
}
