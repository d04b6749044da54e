/// <summary>
/// Kinds of attack: ranged, melee, missile, grapple, or area.
/// </summary>
public enum AttackCategories
{
	Ranged,
	Melee,
	Missile,
	Grapple,
	Area
}
