using System.Collections.Generic;

/// <summary>
/// Per-category log switches. Plain logs are off unless a category is listed in
/// verboseCategories; warnings, errors and exceptions are on unless it is in mutedCategories.
/// </summary>
public static class LogSettings
{
	public static HashSet<string> verboseCategories = new HashSet<string>();
	public static HashSet<string> mutedCategories = new HashSet<string>();

	public static bool Log(string category)
	{
		return verboseCategories.Contains(category);
	}

	public static bool LogWarning(string category, int level = 0)
	{
		return !mutedCategories.Contains(category);
	}

	public static bool LogError(string category)
	{
		return !mutedCategories.Contains(category);
	}

	public static bool LogException(string category)
	{
		return !mutedCategories.Contains(category);
	}
}
