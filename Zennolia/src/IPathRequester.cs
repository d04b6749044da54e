using UnityEngine;

/// <summary>
/// Something that asks its ObjectPathHandler for paths from startPoint to endPoint.
/// </summary>
public interface IPathRequester
{
	Vector3 startPoint { get; }
	Vector3 endPoint { get; }
	bool pathRequested { get; }
	void PathReady();
}
