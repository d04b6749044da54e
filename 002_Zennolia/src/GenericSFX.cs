public enum GenericSFX
{
	StatusEffects
}
