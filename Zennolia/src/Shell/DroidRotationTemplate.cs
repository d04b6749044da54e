/*
 * Reads one droid-pack offer of the shop rotation from JSON and presents it as an IPurchasable,
 * with its icon fetched by name from the remote asset service.
 */
using WyrmTale;

namespace Shell
{
	/// <summary>
	/// One droid pack of the shop's rotation: which pack (Type), its title key and its price.
	/// </summary>
	public class DroidRotationTemplate : IPurchasable
	{
		public string TemplateId { get; set; }
		public DroidShopId Type { get; set; }
		public string typeKey { get; set; }
		public string Name { get; set; }
		public string Description { get; set; }
		public string IconName { get; set; }
		public UnityEngine.Sprite Icon { get { return ServicesManager.remoteAssetService.GetIcon(IconName); } }
		/// <summary>
		/// Always Droid, whatever the JSON holds.
		/// </summary>
		public ShopBundle.CategoryType Category { get { return ShopBundle.CategoryType.Droid; } }
		public int Order { get; set; }
		public InventoryItemTemplate Cost { get; set; }
		/// <summary>
		/// Mirrors TemplateId, which comes from the JSON "id" field.
		/// </summary>
		public string Id { get { return TemplateId; } }

		public static explicit operator DroidRotationTemplate(JSON json)
		{
			// "type" is parsed case-sensitively, unlike the droid template's fields; a missing
			// "type" gives Daily and an unknown name makes Enum.Parse throw.
			return new DroidRotationTemplate
			{
				TemplateId = json.ToString("id"),
				Type = (DroidShopId)System.Enum.Parse(typeof(DroidShopId), json.ToString("type", "Daily")),
				typeKey = json.ToString("typeKey"),
				Name = json.ToString("name"),
				Description = json.ToString("description"),
				IconName = json.ToString("icon"),
				Order = json.ToInt("order"),
				Cost = (InventoryItemTemplate)json.ToJSON("cost")
			};
		}
	}
}
