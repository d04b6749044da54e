/// <summary>
/// Names the two kinds of shared sound: status effects and collisions.
/// </summary>
public enum GenericSFX
{
	StatusEffects,
	Collisions
}
