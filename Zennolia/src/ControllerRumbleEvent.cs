/*
 * Holds the settings of one pooled controller rumble. ObjectPoolInit resets every field to a
 * silent, non-recurring event with zero duration, linear curves and no epicenter, and
 * SetZeroRumble is the part of that reset that silences the event.
 */
using UnityEngine;

/// <summary>
/// One rumble of a game controller (pooled): motor strengths, switching frequencies and amplitudes,
/// decay over its duration and falloff with distance from its epicenter.
/// </summary>
public class ControllerRumbleEvent : ReusableObjectBase<ControllerRumbleEvent>
{
	public float rumbleDuration;
	public bool recurring;
	public float startingSmallMotorIntensity;
	public float startingLargeMotorIntensity;
	public float switchFrequencyLow;
	public float switchFrequencyHigh;
	public float switchAmplitudeLow;
	public float switchAmplitudeHigh;
	public float switchSinWaveFrequency;
	public float switchSinWaveAmplitude;
	public float switchRightSinFrequencyPercentageOffset;
	public AnimationCurve rumbleDecayCurve;
	public AnimationCurve rumbleFalloffWithDistance;
	public float maxDistance;
	public Vector3? epicenter;

	/// <summary>
	/// Zeroes only the two motor intensities and the two switch amplitudes; duration, frequencies,
	/// curves, distance and epicenter keep their values.
	/// </summary>
	public void SetZeroRumble()
	{
		startingSmallMotorIntensity = 0f;
		startingLargeMotorIntensity = 0f;
		switchAmplitudeLow = 0f;
		switchAmplitudeHigh = 0f;
	}

	public override void ObjectPoolInit()
	{
		rumbleDuration = 0f;
		recurring = false;
		SetZeroRumble();
		switchFrequencyLow = switchFrequencyHigh = 0f;
		switchSinWaveFrequency = switchSinWaveAmplitude = switchRightSinFrequencyPercentageOffset = 0f;
		// Both default curves map 0 to 0 and 1 to 1, so an input of 0.25 reads back 0.25.
		rumbleDecayCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
		rumbleFalloffWithDistance = AnimationCurve.Linear(0f, 0f, 1f, 1f);
		maxDistance = 0f;
		epicenter = null;
	}
}
