/*
 * Plain serializable data for one camera shake with no logic of its own; both curves start as a
 * straight line from (0,0) to (1,1).
 */
using UnityEngine;

/// <summary>
/// Inspector settings of a camera shake.
/// </summary>
[System.Serializable]
public class SimpleCameraShakeEvent
{
	public float startingShakeIntensity = 1f;
	public float shakeDuration = 0.5f;
	public float minShakePeriod = 0.02f;
	public float maxShakePeriod = 0.1f;
	public float maxDistance;
	public AnimationCurve shakeDecayCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
	public AnimationCurve shakeFalloffWithDistance = AnimationCurve.Linear(0f, 0f, 1f, 1f);
}
