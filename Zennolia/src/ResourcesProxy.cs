using UnityEngine;

/// <summary>
/// The one door through which the dungeon catalogue reads Resources.
/// </summary>
public static class ResourcesProxy
{
	public static ResourceRequest LoadAsync<T>(string path) where T : Object
	{
		return Resources.LoadAsync<T>(path);
	}
}
