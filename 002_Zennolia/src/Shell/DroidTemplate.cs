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

		public UnityEngine.Sprite Icon
		{
			get { return ServicesManager.remoteAssetService.GetIcon(IconName); }
		}

		public static explicit operator DroidTemplate(JSON json)
		{
			return new DroidTemplate
			{
				Name = json.ToString("name", string.Empty),
				IconName = json.ToString("icon", string.Empty)
			};
		}
	}
}
