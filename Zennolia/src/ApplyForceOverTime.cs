using UnityEngine;

/// <summary>
/// Pushes the rigidbody of its object with a force spread over a duration (a knockback on a prop).
/// A weakening push records who caused it.
/// </summary>
public class ApplyForceOverTime : MonoBehaviour
{
	private Vector3 _force;
	private Vector3 _point;
	private ForceMode _mode;
	private float _remaining;
	private float _duration;

	public bool weakened { get; private set; }
	public GameObject triggeringObject { get; private set; }

	/// <summary>
	/// A duration of 0 applies the whole force in the next physics step.
	/// </summary>
	public void ApplyForce(Vector3 force, Vector3 point, ForceMode mode, float duration, bool weaken = false, bool triggerDirection = false, GameObject triggeringObject = null)
	{
		_force = force;
		_point = point;
		_mode = mode;
		_duration = duration;
		_remaining = Mathf.Max(duration, Time.fixedDeltaTime);
		weakened = weaken;
		this.triggeringObject = triggeringObject;
	}

	private void FixedUpdate()
	{
		if (_remaining <= 0f) return;
		Rigidbody body = GetComponent<Rigidbody>();
		float step = Mathf.Min(Time.fixedDeltaTime, _remaining);
		_remaining -= step;
		if (!body) return;
		float share = _duration > 0f ? step / _duration : 1f;
		body.AddForceAtPosition(_force * share, _point, _mode);
		if (_remaining <= 0f) weakened = false;
	}
}
