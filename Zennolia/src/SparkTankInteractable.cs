/*
 * Implements a grabbable prop whose grab state is the single held grabber: GrabObject records it
 * and the grab time, and ReleaseObject clears it. Update turns _resistGrab off once a grab has
 * lasted _resistTime seconds, and nothing in this class turns it back on.
 */
using System;
using UnityEngine;

/// <summary>
/// A prop a grapple can pick up. It resists the first pull for _resistTime seconds; letting go
/// before then keeps it resisting.
/// </summary>
public class SparkTankInteractable : InteractableObject, IGrabbableObject
{
	public float _resistTime = 0.5f;

	protected bool _resistGrab = true;

	private IGrabbingObject _grabber;

	private float _grabTime;

	public bool isHeld => _grabber != null;

	public bool isGrabbable { get; private set; } = true;

	public bool isGrabPending { get; set; }

	public bool fixedOrientation => false;

	public Vector3 grabPoint => transform.position;

	public Vector3 orientationForward => transform.forward;

	public GameObject rootObject => this ? gameObject : null;

	public Vector3 position
	{
		get { return transform.position; }
		set { transform.position = value; }
	}

	public float rotationScalar => 1f;

	public float approachScalar => 1f;

	public event Action<IGrabbingObject> OnGrabbed;

	public event Action<IGrabbingObject> OnReleased;

	public virtual void GrabObject(IGrabbingObject grabber)
	{
		_grabber = grabber;
		isGrabPending = false;
		// Each grab restarts the resist timer; grabbed at 10.0 s with the default 0.5, resisting
		// ends on the first Update at or after 10.5 s.
		_grabTime = Time.time;
		OnGrabbed?.Invoke(grabber);
	}

	public virtual void ReleaseObject()
	{
		// The grabber is cleared before OnReleased runs, so handlers already see isHeld false;
		// releasing while nothing is held raises no event.
		IGrabbingObject grabber = _grabber;
		_grabber = null;
		if (grabber != null)
		{
			OnReleased?.Invoke(grabber);
		}
	}

	public bool IsGrabbedBy(GameObject grabbingObject)
	{
		return _grabber != null && _grabber.rootObject == grabbingObject;
	}

	public void SetGrabbable(bool grabbable)
	{
		isGrabbable = grabbable;
	}

	protected virtual void Update()
	{
		if (_resistGrab && isHeld && Time.time - _grabTime >= _resistTime)
		{
			_resistGrab = false;
		}
	}
}
