using UnityEngine;

/// <summary>
/// Vector helpers for the AI, which works on the horizontal X/Z plane. Angles are in degrees;
/// a positive angle turns clockwise seen from above (from forward toward right), as
/// Quaternion.Euler(0, angle, 0) does.
/// </summary>
public static class Vector3Extensions
{
	public static float Distance(this Vector3 a, Vector3 b)
	{
		return Vector3.Distance(a, b);
	}

	public static float Distance(this Vector3 a, Transform b)
	{
		return Vector3.Distance(a, b.position);
	}

	public static float Angle(this Vector3 from, Vector3 to)
	{
		return Vector3.Angle(from, to);
	}

	/// <summary>
	/// Angle from one vector to another about the up axis: positive when to lies clockwise of from.
	/// </summary>
	public static float SignedAngle(this Vector3 from, Vector3 to)
	{
		float angle = Vector3.Angle(from, to);
		return Vector3.Cross(from, to).y < 0f ? -angle : angle;
	}

	/// <summary>
	/// Turns the vector about the up axis by the given degrees.
	/// </summary>
	public static Vector3 Rotate(this Vector3 v, float degrees)
	{
		return Quaternion.Euler(0f, degrees, 0f) * v;
	}

	/// <summary>
	/// A quarter turn clockwise seen from above: forward becomes right.
	/// </summary>
	public static Vector3 RotateCW90(this Vector3 v)
	{
		return new Vector3(v.z, v.y, -v.x);
	}

	/// <summary>
	/// A quarter turn counter-clockwise seen from above: forward becomes left.
	/// </summary>
	public static Vector3 RotateCCW90(this Vector3 v)
	{
		return new Vector3(-v.z, v.y, v.x);
	}

	/// <summary>
	/// Whether the segments p1..p1+d1 and p2..p2+d2 cross on the X/Z plane. Parallel segments
	/// never do.
	/// </summary>
	public static bool LineSegmentsIntersect(Vector3 p1, Vector3 d1, Vector3 p2, Vector3 d2)
	{
		float denom = d1.x * d2.z - d1.z * d2.x;
		if (Mathf.Abs(denom) < 1e-6f)
			return false;
		Vector3 gap = p2 - p1;
		float t = (gap.x * d2.z - gap.z * d2.x) / denom;
		float u = (gap.x * d1.z - gap.z * d1.x) / denom;
		return t >= 0f && t <= 1f && u >= 0f && u <= 1f;
	}
}
