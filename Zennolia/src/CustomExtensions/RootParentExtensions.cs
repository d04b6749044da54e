using UnityEngine;

namespace CustomExtensions
{
	/// <summary>
	/// The root parent of a transform: the nearest ancestor (or itself) that is an entity or carries
	/// a RootParentScript, so a ship in a squad object gives the ship; failing that, the top of its
	/// hierarchy.
	/// </summary>
	public static class RootParentExtensions
	{
		/// <summary>
		/// Roots are found afresh on each call, so there is no lookup to use.
		/// </summary>
		public static Transform GetRootParent(Transform transform, bool useLookup = true, bool includeSelf = true)
		{
			if (transform == null) return null;
			Transform current = includeSelf ? transform : (transform.parent ? transform.parent : transform);
			for (Transform t = current; t != null; t = t.parent)
			{
				if (t.GetComponent<Entity>() || t.GetComponent<RootParentScript>()) return t;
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
