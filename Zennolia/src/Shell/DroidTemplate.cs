using WyrmTale;

namespace Shell
{
	/// <summary>
	/// Static definition of a droid, from the "DroidData" game data table.
	/// </summary>
	public class DroidTemplate
	{
		public string Id { get; set; }
		public string Name { get; set; }
		public string IconName { get; set; }
		public DroidClass Class { get; set; }
		public string ClassKey { get; set; }
		public DroidRarity Rarity { get; set; }
		public string RarityKey { get; set; }
		/// <summary>
		/// The unit template of the droid's ship; empty for a droid with no ship.
		/// </summary>
		public string DroidBehavior { get; set; }
		/// <summary>
		/// How many upgrades the droid can come with; 0 = none.
		/// </summary>
		public int UpgradePoolSize { get; set; }

		public UnityEngine.Sprite Icon
		{
			get { return ServicesManager.remoteAssetService.GetIcon(IconName); }
		}

		public static explicit operator DroidTemplate(JSON json)
		{
			return new DroidTemplate
			{
				Name = json.ToString("name", string.Empty),
				IconName = json.ToString("icon", string.Empty),
				Class = (DroidClass)System.Enum.Parse(typeof(DroidClass), json.ToString("class", "None"), true),
				ClassKey = json.ToString("classKey", string.Empty),
				Rarity = (DroidRarity)System.Enum.Parse(typeof(DroidRarity), json.ToString("rarity", "Common"), true),
				RarityKey = json.ToString("rarityKey", string.Empty),
				DroidBehavior = json.ToString("behavior", string.Empty),
				UpgradePoolSize = json.ToInt("upgradePoolSize")
			};
		}
	}
}
