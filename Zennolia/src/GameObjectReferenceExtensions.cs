using System.Collections.Generic;
using UnityEngine;

public static class GameObjectReferenceExtensions
{
	/// <summary>
	/// The prefabs of the references, loading each on the way.
	/// </summary>
	public static IEnumerable<GameObject> Array(this GameObjectReference[] references)
	{
		foreach (GameObjectReference reference in references)
		{
			yield return reference;
		}
	}
}
