/*
 * Turns one entry of the shop data's "iap" list into a purchasable item of the crash coin
 * category. Its Id is the TemplateId that IAPService registers as the store product id.
 */
using WyrmTale;

namespace Shell
{
	/// <summary>
	/// A store product: crash coins bought with real money. Cash is the store's price text.
	/// </summary>
	public class IapTemplate : IPurchasable
	{
		public string TemplateId { get; set; }
		public string Cash { get; set; }
		public string Name { get; set; }
		public string Description { get; set; }
		public string IconName { get; set; }
		/// <summary>
		/// The icon is looked up through the remote asset service on every read and is not kept.
		/// </summary>
		public UnityEngine.Sprite Icon { get { return ServicesManager.remoteAssetService.GetIcon(IconName); } }
		public ShopBundle.CategoryType Category { get { return ShopBundle.CategoryType.CrashCoin; } }
		public int Order { get; set; }
		public InventoryItemTemplate Cost { get; set; }
		public string Id { get { return TemplateId; } }

		/// <summary>
		/// Cost is filled from the entry's "reward" object, not from a price field.
		/// </summary>
		public static explicit operator IapTemplate(JSON json)
		{
			return new IapTemplate
			{
				TemplateId = json.ToString("id"),
				Cash = json.ToString("cash"),
				Name = json.ToString("name"),
				Description = json.ToString("description"),
				IconName = json.ToString("icon"),
				Order = json.ToInt("order"),
				Cost = (InventoryItemTemplate)json.ToJSON("reward")
			};
		}
	}
}
