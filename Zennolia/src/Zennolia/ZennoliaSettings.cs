using System;

namespace Zennolia
{
	/// <summary>
	/// Formatting shared by the Zennolia menus.
	/// </summary>
	public static class ZennoliaSettings
	{
		/// <summary>
		/// Approximate: the two largest units, "2d 3h", "3h 4m", "4m 5s" or "5s". Exact: a clock,
		/// "03:04:05", with the days before it, "2d 03:04:05". Negative spans count as zero.
		/// </summary>
		public static string FormatDuration(TimeSpan t, bool approximate = true)
		{
			if (t < TimeSpan.Zero)
			{
				t = TimeSpan.Zero;
			}
			if (!approximate)
			{
				string clock = string.Format("{0:00}:{1:00}:{2:00}", t.Hours, t.Minutes, t.Seconds);
				return t.Days > 0 ? string.Format("{0}d {1}", t.Days, clock) : clock;
			}
			if (t.Days > 0)
			{
				return string.Format("{0}d {1}h", t.Days, t.Hours);
			}
			if (t.Hours > 0)
			{
				return string.Format("{0}h {1}m", t.Hours, t.Minutes);
			}
			if (t.Minutes > 0)
			{
				return string.Format("{0}m {1}s", t.Minutes, t.Seconds);
			}
			return string.Format("{0}s", t.Seconds);
		}
	}
}
