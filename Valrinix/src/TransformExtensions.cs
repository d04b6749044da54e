using UnityEngine;

/// <summary>
/// Transform helpers for the AI: distances between positions and angles against the forward axis.
/// </summary>
public static class TransformExtensions
{
	public static float Distance(this Transform t, Vector3 position)
	{
		return Vector3.Distance(t.position, position);
	}

	public static float Distance(this Transform t, Transform other)
	{
		return Vector3.Distance(t.position, other.position);
	}

	/// <summary>
	/// Angle between the two forward axes.
	/// </summary>
	public static float Angle(this Transform t, Transform other)
	{
		return Vector3.Angle(t.forward, other.forward);
	}

	/// <summary>
	/// Angle between the forward axis and a direction.
	/// </summary>
	public static float Angle(this Transform t, Vector3 direction)
	{
		return Vector3.Angle(t.forward, direction);
	}
}
