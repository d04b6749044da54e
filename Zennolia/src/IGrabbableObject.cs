/*
 * Something a grapple can hold. GrappleModule calls GrabObject, sets position every frame to reel
 * the object in, and calls ReleaseObject to let go.
 */
using System;
using UnityEngine;

/// <summary>
/// Something a grapple or claw can pick up.
/// </summary>
public interface IGrabbableObject
{
	bool isHeld { get; }
	bool isGrabbable { get; }
	bool isGrabPending { get; set; }
	bool fixedOrientation { get; }
	Vector3 grabPoint { get; }
	Vector3 orientationForward { get; }
	GameObject rootObject { get; }
	Vector3 position { get; set; }
	float rotationScalar { get; }
	/// <summary>
	/// GrappleModule multiplies its reel speed by this: 40 × 0.5 reels in at 20 units per second.
	/// </summary>
	float approachScalar { get; }

	event Action<IGrabbingObject> OnGrabbed;
	event Action<IGrabbingObject> OnReleased;

	void GrabObject(IGrabbingObject grabber);
	void ReleaseObject();
	/// <summary>
	/// GrappleModule drops its hold once this is false for its own entity's object.
	/// </summary>
	bool IsGrabbedBy(GameObject grabbingObject);
	void SetGrabbable(bool grabbable);
}
