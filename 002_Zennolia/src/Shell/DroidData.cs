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
		/// Id is not read from JSON; the inventory entry sets it.
		/// </summary>
		public static explicit operator DroidData(JSON json)
		{
			return new DroidData
			{
				TemplateId = json.ToString("gameData", string.Empty),
				Level = json.ToLong("level"),
				Xp = json.ToLong("exp")
			};
		}
	}
}
