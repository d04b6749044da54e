using UnityEngine;

/// <summary>
/// Debug calls that only act in development builds.
/// </summary>
public static class DebugLogWrapper
{
	/// <summary>
	/// Pauses the editor at a state that should not happen.
	/// </summary>
	public static void Break()
	{
		Debug.Break();
	}
}
