using WyrmTale;

namespace Shell
{
	/// <summary>
	/// One droid owned by the player.
	/// </summary>
	public class DroidData
	{
		public long Id { get; set; }
		public string TemplateId { get; set; }
		public long Level { get; set; }
		public long Xp { get; set; }
		/// <summary>
		/// The template id of the upgrade that the droid came with; empty for none.
		/// </summary>
		public string UpgradeId { get; set; }

		/// <summary>
		/// The experience at which the droid reaches its next level; 0 at the last level.
		/// </summary>
		public long XpToNextLevel
		{
			get { return ServicesManager.gameDataService.GetExpForDroidLevel(GetTemplate().Rarity, Level + 1); }
		}

		public DroidTemplate GetTemplate()
		{
			return ServicesManager.gameDataService.GetDroidTemplate(TemplateId);
		}

		/// <summary>
		/// Id is not read from JSON; the inventory entry sets it.
		/// </summary>
		public static explicit operator DroidData(JSON json)
		{
			return new DroidData
			{
				TemplateId = json.ToString("gameData", string.Empty),
				Level = json.ToLong("level"),
				Xp = json.ToLong("exp"),
				UpgradeId = json.ToString("upgradeId", string.Empty)
			};
		}
	}
}
