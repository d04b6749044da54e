/// <summary>
/// Background states of a character portrait.
/// </summary>
public enum CharacterAnimationStates
{
	Idle,
	Talking,
	Death,
	Idle_Mech,
	Death_Mech
}
