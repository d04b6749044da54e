/// <summary>
/// The kinds of damage number: normal, enemy-taken, health and shields.
/// </summary>
public enum DamageNumberTypes
{
	NormalDamage,
	EnemyTakeDamage,
	Health,
	Shields
}
