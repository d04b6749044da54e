using UnityEngine;

public static class MathUtils
{
	/// <summary>
	/// The smallest power of two that is at least v: 5 gives 8, 8 gives 8 and 9 gives 16.
	/// </summary>
	public static int NearestPowerOfTwo(int v)
	{
		int power = 1;
		while (power < v)
		{
			power <<= 1;
		}
		return power;
	}

	/// <summary>
	/// Distance from p to the nearest point of the segment a-b.
	/// </summary>
	public static float DistanceFromPointToLineSeg(Vector2 a, Vector2 b, Vector2 p)
	{
		Vector2 ab = b - a;
		float lengthSqr = ab.sqrMagnitude;
		if (lengthSqr <= Mathf.Epsilon)
		{
			return (p - a).magnitude;
		}
		float t = Mathf.Clamp01(Vector2.Dot(p - a, ab) / lengthSqr);
		return (p - (a + ab * t)).magnitude;
	}
}
