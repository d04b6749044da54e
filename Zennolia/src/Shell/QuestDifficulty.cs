/*
 * Two quest difficulty levels; Easy is 0 and is therefore the default.
 */
namespace Shell
{
	public enum QuestDifficulty
	{
		Easy,
		Hard,
	}
}
