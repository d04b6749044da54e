/*
 * Reads one ship level's experience value and tier, as longs, from "levelExp" and "tier".
 */
using WyrmTale;

namespace Shell
{
	public class ShipLevelExpTemplate
	{
		public ShipLevelExpTemplate() { }
		
		public long LevelExp { get; set; }
		public long Tier { get; set; }

		public static explicit operator ShipLevelExpTemplate(JSON json)
		{
			return new ShipLevelExpTemplate
			{
				LevelExp = json.ToLong("levelExp"),
				Tier = json.ToLong("tier"),
			};
		}
	}
}
