using UnityEngine;

/// <summary>
/// What the engine effects read from a ship engine.
/// </summary>
public interface IShipEngineModule
{
	float thrustThrottle { get; }
	float GetEngineStateAverage(EngineStates state);
	float GetInterpolationTValue(ParticleInterpolationAxes axis);
	Vector3 GetStateForward(EngineStates state);
}
