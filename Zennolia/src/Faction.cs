/// <summary>
/// The sides of the game; units and interactables belong to one.
/// </summary>
public class Faction
{
	public enum Id
	{
		None,
		Imperial,
		Raider,
		Bug,
	}
}
