using System;

/// <summary>
/// A rectangle on the ground plane: x from left to right, z from bottom to top.
/// </summary>
[Serializable]
public class RegionBoundary
{
	public float left;
	public float right;
	public float top;
	public float bottom;
}
