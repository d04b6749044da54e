/// <summary>
/// The droid effects DroidEffectsHandler tracks, kept as a set per entity.
/// </summary>
public enum DroidAbilityType
{
	BoostTrail,
	DeflectProjectile,
	DodgeRecharge,
	PrimaryFire,
	ResistElementEffect,
	ResistKnockback,
	ShieldRecharge,
	ThrustTrail,
	WeaponKnockback
}
