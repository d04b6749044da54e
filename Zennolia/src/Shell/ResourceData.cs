/*
 * Reads a resource balance from JSON: an amount and a "gameData" string mapped to
 * ResourceTemplateId.
 */
using WyrmTale;

namespace Shell
{
	public class ResourceData
	{
		public ResourceData() { }

		public long Amount { get; set; }
		public PlayerDataConstants.ResourceTemplateId TemplateId { get; set; }

		public static explicit operator ResourceData(JSON value)
		{
			var result = new ResourceData();
			result.Amount = value.ToLong("amount");

			var gameDataId = value.ToString("gameData");

			// Unrecognised strings hit the default branch and leave TemplateId at PaidCrashCoin.
			// Such a resource is then indistinguishable from paid crash coin.
			switch (gameDataId)
			{
				case "paidCrashCoin":
					result.TemplateId = PlayerDataConstants.ResourceTemplateId.PaidCrashCoin;
					break;
				case "freeCrashCoin":
					result.TemplateId = PlayerDataConstants.ResourceTemplateId.FreeCrashCoin;
					break;
				case "freeSalvage":
					result.TemplateId = PlayerDataConstants.ResourceTemplateId.FreeSalvage;
					break;
				case "paidSalvage":
					result.TemplateId = PlayerDataConstants.ResourceTemplateId.PaidSalvage;
					break;
				case "droidPart":
					result.TemplateId = PlayerDataConstants.ResourceTemplateId.DroidPart;
					break;
				default:
					break;
			}
			return result;
		}
	}
}
