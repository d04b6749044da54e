using System;
using System.Collections.Generic;
using WyrmTale;

namespace Shell
{
	/// <summary>
	/// Static definition of a boost or bolt-on, from the "ConsumableData" game data table.
	/// </summary>
	public class ConsumableTemplate
	{
		public static IDictionary<string, ConsumableTemplate> Templates { get; set; } = new Dictionary<string, ConsumableTemplate>();

		public string Id { get; set; }
		public string Name { get; set; }
		public string Description { get; set; }
		public string IconName { get; set; }
		public ConsumableType Type { get; set; }
		public EntityStatModifier[] Modifiers { get; set; }

		public UnityEngine.Sprite Icon
		{
			get { return ServicesManager.remoteAssetService.GetIcon(IconName); }
		}

		/// <summary>
		/// "category" is "boost" or "bolton", ignoring case.
		/// </summary>
		public static explicit operator ConsumableTemplate(JSON json)
		{
			return new ConsumableTemplate
			{
				Name = json.ToString("name", string.Empty),
				Description = json.ToString("description", string.Empty),
				IconName = json.ToString("icon", string.Empty),
				Type = (ConsumableType)Enum.Parse(typeof(ConsumableType), json.ToString("category", "boost"), true),
				Modifiers = EntityStatModifier.Array(json.ToArray<string>(PlayerDataConstants.Modifiers, new string[0]))
			};
		}
	}
}
