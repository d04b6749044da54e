using UnityEngine;

namespace CustomExtensions
{
	/// <summary>
	/// The root parent of a transform: the nearest ancestor (or itself) that is an entity or carries
	/// a RootParentScript; failing that, or when asked for the topmost, the top of its hierarchy.
	/// </summary>
	public static class RootParentExtensions
	{
		public static Transform GetRootParent(Transform transform, bool stopAtMarkedRoot = true, bool includeSelf = true)
		{
			if (transform == null) return null;
			Transform current = includeSelf ? transform : (transform.parent ? transform.parent : transform);
			if (stopAtMarkedRoot)
			{
				for (Transform t = current; t != null; t = t.parent)
				{
					if (t.GetComponent<Entity>() || t.GetComponent<RootParentScript>()) return t;
				}
			}
			return current.root;
		}

		/// <summary>
		/// Forgets the root recorded for a child moved to another hierarchy. Roots are found afresh
		/// on each call, so there is nothing recorded to forget.
		/// </summary>
		public static void RemoveChildFromLookup(Transform child)
		{
		}
	}
}
