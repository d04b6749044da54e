using UnityEngine;

/// <summary>
/// Keeps a child object (a target, a shield) in front of its owner. With no input action the
/// child is made at start; otherwise the owner's input makes it.
/// </summary>
public class ForwardTargetObj : MonoBehaviour
{
	public GameObject _childObjPrefab;

	public float _forwardDistance = 2f;

	protected InputActions _inputAction;

	protected GameObject _curChildObj;

	protected virtual void Start()
	{
		if (_inputAction == InputActions.NullAction)
		{
			CreateChildObj();
		}
	}

	protected virtual void CreateChildObj()
	{
		_curChildObj = Instantiate(_childObjPrefab, transform.position + transform.forward * _forwardDistance, transform.rotation);
		_curChildObj.transform.parent = transform;
	}
}
