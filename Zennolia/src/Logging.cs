using UnityEngine;

/// <summary>
/// The game's log lines.
/// </summary>
public static class Logging
{
	public static void Log(string message)
	{
		Debug.Log(message);
	}

	public static void LogError(string message)
	{
		Debug.LogError(message);
	}
}
