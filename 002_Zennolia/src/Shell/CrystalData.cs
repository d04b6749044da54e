using WyrmTale;

namespace Shell
{
	/// <summary>
	/// A blue crystal in one of the player's appraisal slots.
	/// </summary>
	public class CrystalData
	{
		public long Id { get; set; }
		public string TemplateId { get; set; }
		public int Slot { get; set; }
		/// <summary>
		/// Seconds of appraisal left; 0 when done.
		/// </summary>
		public long remainingSeconds { get; set; }

		public static explicit operator CrystalData(JSON json)
		{
			return new CrystalData
			{
				TemplateId = json.ToString("gameData", string.Empty),
				Slot = json.ToInt("slot"),
				remainingSeconds = json.ToLong("remainingSeconds")
			};
		}
	}
}
