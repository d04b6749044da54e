/*
 * Wraps the purchase of an upgrade as a shop item in the Upgrade category. It is either bound to a
 * specific upgrade, taking that upgrade's template cost, or built from a bare cost.
 */
using UnityEngine;
using WyrmTale;

namespace Shell
{
	public class UpgradeItem : IPurchasable
	{
		/// <summary>
		/// Cost comes from the upgrade's template, so GetTemplate must find one.
		/// </summary>
		public UpgradeItem(UpgradeData upgradeData)
		{
			this.upgradeData = upgradeData;
			Cost = upgradeData.GetTemplate().Cost;
		}

		/// <summary>
		/// upgradeData stays null with this constructor.
		/// </summary>
		public UpgradeItem(InventoryItemTemplate cost)
		{
			Cost = cost;
		}

		public string Id
		{
			get { return "upgrade"; }
		}

		public string Name
		{
			get { return "upgrade"; }
		}

		public string Description
		{
			get { return "upgrade"; }
		}

		public Sprite Icon { get; protected set; }
		
		public ShopBundle.CategoryType Category
		{
			get { return ShopBundle.CategoryType.Upgrade; }
		}

		public int Order
		{
			get { return 0; }
		}

		public InventoryItemTemplate Cost { get; protected set; }
		public UpgradeData upgradeData;
	}
}
