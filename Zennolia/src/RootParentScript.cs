using UnityEngine;

/// <summary>
/// Marks a transform as the root parent of the objects under it (effects parented into a body,
/// pooled props), so lookups from its children stop here.
/// </summary>
public class RootParentScript : MonoBehaviour
{
	private Transform _rootParent;

	public Transform rootParent
	{
		get
		{
			if (!_rootParent) _rootParent = CustomExtensions.RootParentExtensions.GetRootParent(transform.parent ? transform.parent : transform);
			return _rootParent;
		}
	}

	/// <summary>
	/// Forgets the cached root after the object was moved under another parent.
	/// </summary>
	public void ResetLookups()
	{
		_rootParent = null;
	}
}
