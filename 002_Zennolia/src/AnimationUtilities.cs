using System.Collections.Generic;
using UnityEngine;

public static class AnimationUtilities
{
	private static Dictionary<AnimationClip, string> _names = new Dictionary<AnimationClip, string>();

	/// <summary>
	/// The clip's name, read once per clip (reading it allocates in the engine).
	/// </summary>
	public static string GetCachedName(AnimationClip clip)
	{
		string name;
		if (!_names.TryGetValue(clip, out name))
		{
			name = clip.name;
			_names.Add(clip, name);
		}
		return name;
	}
}
