/// <summary>
/// Names nine status effects; their values run 0 to 8 in declared order.
/// </summary>
public enum StatusEffects
{
	Acid,
	Electrified,
	Fire,
	Frozen,
	Gunk,
	Knockback,
	Lava,
	Shockback,
	Stun
}
