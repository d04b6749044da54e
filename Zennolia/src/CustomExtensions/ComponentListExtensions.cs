using System.Collections.Generic;
using UnityEngine;

namespace CustomExtensions
{
	public static class ComponentListExtensions
	{
		/// <summary>
		/// Fills the list with the components of type T on the object and all its descendants.
		/// </summary>
		public static void GetComponentsInAllChildren<T>(GameObject gameObject, List<T> results, bool includeInactive = false)
		{
			results.Clear();
			results.AddRange(gameObject.GetComponentsInChildren<T>(includeInactive));
		}
	}
}
