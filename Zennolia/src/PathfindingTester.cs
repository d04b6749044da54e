/*
 * Registers with a path handler on Start and offers its own position as the path start and an
 * assigned transform's position as the end, while that transform is set.
 */
using UnityEngine;

public class PathfindingTester : MonoBehaviour, IPathRequester
{
	public ObjectPathHandler pathHandler;

	public Transform destinationPoint;

	public bool pathRequested => destinationPoint != null;

	public Vector3 startPoint => base.transform.position;

	public Vector3 endPoint => destinationPoint.position;

	public void Start()
	{
		pathHandler.SetPathRequester(this);
	}

	public void PathReady()
	{
	}
}
