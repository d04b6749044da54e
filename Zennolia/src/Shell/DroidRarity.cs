/*
 * Droid rarity tiers; game data names them, matched ignoring case.
 */
namespace Shell
{
	public enum DroidRarity
	{
		Common,
		Rare,
		Epic,
		Legendary,
	}
}
