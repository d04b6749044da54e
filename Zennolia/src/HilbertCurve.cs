/// <summary>
/// The Hilbert curve on an n by n grid (n a power of two): index d runs from 0 at (0,0) to n*n-1
/// at (n-1,0), and consecutive indices are grid neighbours.
/// </summary>
public static class HilbertCurve
{
	public static int XYToD(int n, int x, int y)
	{
		int d = 0;
		for (int s = n / 2; s > 0; s /= 2)
		{
			int rx = (x & s) > 0 ? 1 : 0;
			int ry = (y & s) > 0 ? 1 : 0;
			d += s * s * ((3 * rx) ^ ry);
			Rotate(n, ref x, ref y, rx, ry);
		}
		return d;
	}

	public static void DToXY(int n, int d, ref int x, ref int y)
	{
		int t = d;
		x = 0;
		y = 0;
		for (int s = 1; s < n; s *= 2)
		{
			int rx = 1 & (t / 2);
			int ry = 1 & (t ^ rx);
			Rotate(s, ref x, ref y, rx, ry);
			x += s * rx;
			y += s * ry;
			t /= 4;
		}
	}

	/// <summary>
	/// Flips and turns a quadrant so the sub-curve in it joins its neighbours.
	/// </summary>
	private static void Rotate(int n, ref int x, ref int y, int rx, int ry)
	{
		if (ry == 0)
		{
			if (rx == 1)
			{
				x = n - 1 - x;
				y = n - 1 - y;
			}
			int t = x;
			x = y;
			y = t;
		}
	}
}
