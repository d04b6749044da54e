/*
 * Describes a health bundle as a shop item. It is priced in "salvage" and its icon is resolved by
 * name through the remote asset service. Id, Description and Order stay at their defaults unless a
 * caller sets them.
 */
using WyrmTale;

namespace Shell
{
	public class HealthBundle : IPurchasable
	{
		public HealthBundle(int amount)
		{
			Name = "_HEALTH_";

			// Icon reads this name on every access. Changing IconName later changes the sprite
			// returned.
			IconName = "healthbolton_bundle";

			Cost = new InventoryItemTemplate("salvage", amount);
		}

		#region IPurchasable implementation

		public string Id { get; set; }

		public string Name { get; set; }

		public string Description { get; set; }
		
		public string IconName { get; set; }
		
		/// <summary>
		/// Not cached: each read asks the remote asset service for the current IconName.
		/// </summary>
		public UnityEngine.Sprite Icon
		{
			get { return ServicesManager.remoteAssetService.GetIcon(IconName); }
		}

		public ShopBundle.CategoryType Category
		{
			get { return ShopBundle.CategoryType.Health; }
		}

		public int Order { get; set; }

		public InventoryItemTemplate Cost { get; set; }
		#endregion
	}
}
