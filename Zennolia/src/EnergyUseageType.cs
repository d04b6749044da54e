/// <summary>
/// How an energy cost is counted: once, per real second or per physics frame.
/// </summary>
public enum EnergyUseageType
{
	SingleUse,
	PerRealWorldSecond,
	PerPhysicsFrame
}
