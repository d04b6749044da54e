using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Finds paths for the object it sits on. A position is on the graph when no obstacle collider
/// covers it. A requested path runs straight from the requester's start to its end.
/// </summary>
public class ObjectPathHandler : MonoBehaviour
{
	public LayerMask obstacleMask = -1;
	public float clearanceRadius = 0.5f;

	private IPathRequester _requester;
	private List<Vector3> _path = new List<Vector3>();

	public List<Vector3> path
	{
		get { return _path; }
	}

	public void SetPathRequester(IPathRequester requester)
	{
		_requester = requester;
	}

	public bool PositionIsOnGraph(Vector3 position)
	{
		foreach (Collider collider in Physics.OverlapSphere(position, clearanceRadius, obstacleMask))
		{
			if (!collider.isTrigger) return false;
		}
		return true;
	}

	private void Update()
	{
		if (_requester == null || !_requester.pathRequested) return;
		_path.Clear();
		_path.Add(_requester.startPoint);
		_path.Add(_requester.endPoint);
		_requester.PathReady();
	}
}
