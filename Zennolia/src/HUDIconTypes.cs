/// <summary>
/// The icons the HUD can show over an object.
/// </summary>
public enum HUDIconTypes
{
	None,
	Objective,
	Merchant,
	Enemy
}
