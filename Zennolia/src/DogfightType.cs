/// <summary>
/// What a dogfight is: a ranked match against another player's defence, a rematch, or a test of
/// the player's own loadout in a test arena.
/// </summary>
public enum DogfightType
{
	Ranked,
	Revenge,
	TestLoadout,
}
