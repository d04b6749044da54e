/*
 * Reads one player level's experience value and its salvage and crash coin bonuses from JSON. The
 * fields are "levelExp", "salvagePickupBonus" and "crashCoinBonus", all read as longs.
 */
using WyrmTale;

namespace Shell
{
	public class PlayerLevelExpTemplate
	{
		public PlayerLevelExpTemplate() { }
		
		public long LevelExp { get; set; }
		public long SalvageBonus { get; set; }
		public long CrashCoinBonus { get; set; }

		public static explicit operator PlayerLevelExpTemplate(JSON json)
		{
			return new PlayerLevelExpTemplate
			{
				LevelExp = json.ToLong("levelExp"),
				SalvageBonus = json.ToLong("salvagePickupBonus"),
				CrashCoinBonus = json.ToLong("crashCoinBonus"),
			};
		}
	}
}
