using UnityEngine;

/// <summary>
/// Finding Valrinix components up the transform hierarchy.
/// </summary>
public static class ValrinixTransformExtensions
{
	/// <summary>
	/// The first T on the transform or on one of its ancestors, nearest first; null when none.
	/// </summary>
	public static T GetFirstAncestorValrinixComponent<T>(this Transform transform) where T : Component
	{
		for (Transform current = transform; current != null; current = current.parent)
		{
			T component = current.GetComponent<T>();
			if (component) return component;
		}
		return null;
	}
}
