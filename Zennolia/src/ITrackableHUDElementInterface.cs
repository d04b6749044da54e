using UnityEngine;

/// <summary>
/// A HUD element that follows a tracked object.
/// </summary>
public interface ITrackableHUDElementInterface
{
	Vector3 onscreenForward { get; set; }
	bool showOnscreenIndicator { get; set; }
	void SetTrackableObjectReference(TrackableObject trackedObject);
}
