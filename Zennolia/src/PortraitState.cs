/// <summary>
/// States a portrait shows: idle, speaking, taking damage or death.
/// </summary>
public enum PortraitState
{
	Idle,
	Speaking,
	TakingDamage,
	Death
}
