/// <summary>
/// The kinds of shield visual.
/// </summary>
public enum ShieldEffects
{
	DirectionalHit,
	Down,
	Pop,
	Recharge
}
