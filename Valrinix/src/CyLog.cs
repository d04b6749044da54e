using UnityEngine;

/// <summary>
/// Log lines of the CY code.
/// </summary>
public static class CyLog
{
	public static void LogWarning(string message)
	{
		Debug.LogWarning(message);
	}
}
