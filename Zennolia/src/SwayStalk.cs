using UnityEngine;

/// <summary>
/// A plant stalk that sways about its start rotation while active; offscreen it stops.
/// </summary>
public class SwayStalk : MonoBehaviour, IOffscreenToggle
{
	public float _swayAngle = 5f;

	public float _swaySpeed = 1f;

	protected bool _stalkActive;

	private Quaternion _baseRotation;

	private float _swayOffset;

	protected virtual void Awake()
	{
		_baseRotation = transform.localRotation;
		_swayOffset = Random.Range(0f, Mathf.PI * 2f);
		_stalkActive = true;
	}

	protected virtual void Update()
	{
		if (_stalkActive)
		{
			float angle = Mathf.Sin(Time.time * _swaySpeed * Mathf.PI * 2f + _swayOffset) * _swayAngle;
			transform.localRotation = _baseRotation * Quaternion.Euler(angle, 0f, 0f);
		}
	}

	public virtual void ToggleTrackableObjectActive(bool active)
	{
		_stalkActive = active;
	}
}
