using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Blends a particle system's emission rate, speed and size between a low and a high setting by
/// the t values of its axes (throttle, velocity, health...); the strongest axis wins.
/// </summary>
public class ParticleSystemInterpolater : MonoBehaviour
{
	public ParticleSystem particles;
	public float minEmissionRate;
	public float maxEmissionRate = 10f;
	public float minSimulationSpeed = 1f;
	public float maxSimulationSpeed = 1f;
	public float minStartSize = 1f;
	public float maxStartSize = 1f;

	private Dictionary<ParticleInterpolationAxes, float> _tValues = new Dictionary<ParticleInterpolationAxes, float>();

	public float GetTValue()
	{
		float t = 0f;
		foreach (float value in _tValues.Values) t = Mathf.Max(t, value);
		return t;
	}

	public void SetInterpolationAxisTValue(ParticleInterpolationAxes axis, float t)
	{
		_tValues[axis] = Mathf.Clamp01(t);
	}

	public void SetTValueForAllAxes(float t)
	{
		foreach (ParticleInterpolationAxes axis in System.Enum.GetValues(typeof(ParticleInterpolationAxes)))
		{
			_tValues[axis] = Mathf.Clamp01(t);
		}
	}

	public void InterpolateParticleSystems()
	{
		if (!particles) particles = GetComponent<ParticleSystem>();
		if (!particles) return;
		float t = GetTValue();
		ParticleSystem.EmissionModule emission = particles.emission;
		emission.rateOverTime = new ParticleSystem.MinMaxCurve(Mathf.Lerp(minEmissionRate, maxEmissionRate, t));
		ParticleSystem.MainModule main = particles.main;
		main.simulationSpeed = Mathf.Lerp(minSimulationSpeed, maxSimulationSpeed, t);
		main.startSizeMultiplier = Mathf.Lerp(minStartSize, maxStartSize, t);
	}
}
