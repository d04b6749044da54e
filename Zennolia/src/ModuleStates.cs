/// <summary>
/// States an entity pushes to its modules; a module can hold several at once.
/// </summary>
[System.Flags]
public enum ModuleStates
{
	None = 0,
	Locked = 1 << 0,
	Frozen = 1 << 1,
	Stunned = 1 << 2,
	Background = 1 << 3,
	Elec = 1 << 4,
	RigidbodyOverride = 1 << 5,
	Grabbed = 1 << 6,
	HardLocked = 1 << 7,
	TargetEscaped = 1 << 8,
	Vulnerable = 1 << 9,
	StalledEngine = 1 << 10
}
