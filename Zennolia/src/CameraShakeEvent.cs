using UnityEngine;

/// <summary>
/// One live camera shake (pooled), played by the DynamicCameraFocuser. It decays over its duration
/// and fades with distance from its epicenter; a recurring one shakes until it is expired.
/// </summary>
public class CameraShakeEvent : ReusableObjectBase<CameraShakeEvent>
{
	public float shakeTimer;
	public float shakeDuration;
	public float startingShakeIntensity;
	public float minShakePeriod;
	public float maxShakePeriod;
	public float maxDistance;
	public bool recurring;
	public Vector3? epicenter;
	public AnimationCurve shakeDecayCurve;
	public AnimationCurve shakeFalloffWithDistance;

	private bool _expired;

	/// <summary>
	/// Also true once the event went back to the pool.
	/// </summary>
	public bool isExpired
	{
		get { return _expired || !inUse; }
		set { _expired = value; }
	}

	public static CameraShakeEvent NewCameraShakeEvent()
	{
		return NewObject();
	}

	public static CameraShakeEvent NewCameraShakeEvent(SimpleCameraShakeEvent settings, Vector3 epicenter)
	{
		CameraShakeEvent shake = NewObject();
		shake.startingShakeIntensity = settings.startingShakeIntensity;
		shake.shakeDuration = settings.shakeDuration;
		shake.minShakePeriod = settings.minShakePeriod;
		shake.maxShakePeriod = settings.maxShakePeriod;
		shake.maxDistance = settings.maxDistance;
		shake.shakeDecayCurve = settings.shakeDecayCurve;
		shake.shakeFalloffWithDistance = settings.shakeFalloffWithDistance;
		shake.epicenter = epicenter;
		return shake;
	}

	public override void ObjectPoolInit()
	{
		shakeTimer = 0f;
		shakeDuration = 0.5f;
		startingShakeIntensity = 1f;
		minShakePeriod = 0.02f;
		maxShakePeriod = 0.1f;
		maxDistance = 0f;
		recurring = false;
		epicenter = null;
		shakeDecayCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
		shakeFalloffWithDistance = AnimationCurve.Linear(0f, 0f, 1f, 1f);
		_expired = false;
	}
}
