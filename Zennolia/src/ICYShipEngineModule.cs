using UnityEngine;

/// <summary>
/// An engine the CY ship AI steers: each control input is held for the given duration.
/// </summary>
public interface ICYShipEngineModule
{
	Vector3 velocity { get; set; }
	void SetThrustThrottle(float degree, float duration);
	void SetStrafeThrottle(float degree, float duration);
	void SetStabilizationThrottle(float degree, float duration);
	void SetBoost(bool apply, float duration);
	void SetHeading(Vector3 heading, float duration);
	void SetExplicitMode(bool enabled);
}
