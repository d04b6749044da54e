using System;

public static class EnumExtensions
{
	/// <summary>
	/// Returns the enum member that value names, or default(T) when it names none.
	/// </summary>
	public static T TryParse<T>(string value, bool ignoreCase) where T : struct
	{
		T result;
		return Enum.TryParse<T>(value, ignoreCase, out result) ? result : default(T);
	}
}
