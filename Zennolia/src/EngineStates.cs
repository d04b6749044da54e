/// <summary>
/// The modes an engine can be set to, from Juke through Ambient.
/// </summary>
public enum EngineStates
{
	Juke,
	Boost,
	Thrust,
	Stabilize,
	ReverseThrust,
	Strafe,
	Rotate,
	Struggle,
	Spoofed,
	Stopped,
	Ambient
}
