using WyrmTale;

namespace Shell
{
	/// <summary>
	/// Static definition of a crystal (a relic that is analyzed for rewards), from the
	/// "CrystalData" game data table.
	/// </summary>
	public class CrystalTemplate
	{
		public string Id { get; set; }
		public int Tier { get; set; }
		public string IconName { get; set; }

		public UnityEngine.Sprite Icon
		{
			get { return ServicesManager.remoteAssetService.GetIcon(IconName); }
		}

		public static explicit operator CrystalTemplate(JSON json)
		{
			return new CrystalTemplate
			{
				Tier = json.ToInt("tier", 1),
				IconName = json.ToString("icon", string.Empty)
			};
		}
	}
}
