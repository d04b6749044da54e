/*
 * Holds one owned consumable stack read from JSON, and finds its static definition in
 * ConsumableTemplate.Templates.
 */
using WyrmTale;

namespace Shell
{
	/// <summary>
	/// A stack of one consumable owned by the player.
	/// </summary>
	public class ConsumableData
	{
		public long Id { get; set; }
		public string TemplateId { get; set; }
		public long Quantity { get; set; }

		public ConsumableTemplate GetTemplate()
		{
			ConsumableTemplate template;
			// TryGetValue leaves template null for an unknown id.
			ConsumableTemplate.Templates.TryGetValue(TemplateId, out template);
			return template;
		}

		/// <summary>
		/// Id is not read here; "gameData" names the template.
		/// </summary>
		public static explicit operator ConsumableData(JSON json)
		{
			return new ConsumableData
			{
				TemplateId = json.ToString("gameData", string.Empty),
				Quantity = json.ToLong("amount")
			};
		}
	}
}
