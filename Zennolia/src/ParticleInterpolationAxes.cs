/// <summary>
/// Axes whose t values ParticleSystemInterpolater keeps, taking the largest.
/// </summary>
public enum ParticleInterpolationAxes
{
	BankAngle,
	EnergyResource,
	Health,
	Velocity,
	ThrustThrottle
}
