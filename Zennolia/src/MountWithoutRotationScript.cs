using UnityEngine;

/// <summary>
/// Follows a transform's position but keeps its own rotation; when the parent is gone it stays
/// where it was.
/// </summary>
public class MountWithoutRotationScript : MonoBehaviour
{
	private Transform _parent;

	private Vector3 _offset;

	public void SetParent(Transform parent)
	{
		_parent = parent;
		_offset = parent ? transform.position - parent.position : Vector3.zero;
	}

	private void LateUpdate()
	{
		if (_parent)
		{
			transform.position = _parent.position + _offset;
		}
	}
}
