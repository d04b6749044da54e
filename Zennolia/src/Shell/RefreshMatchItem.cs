/*
 * Describes refreshing the dogfight match list as a shop item. Unlike the other fixed items, the
 * caller picks both the cost type and the amount. The icon is the common refresh-match icon,
 * fetched on every read.
 */
using WyrmTale;
using UnityEngine;

namespace Shell
{
	public class RefreshMatchItem : IPurchasable
	{
		public RefreshMatchItem(string costType, int costAmount)
		{
			Cost = new InventoryItemTemplate(costType, costAmount);
		}

		public string Id
		{
			get { return "refresh match"; }
		}

		public string Name
		{
			get { return "refresh match"; }
		}

		public string Description
		{
			get { return "refresh match"; }
		}

		public UnityEngine.Sprite Icon
		{
			get { return Zennolia.ZennoliaController.GetCommonIcon(Zennolia.CommonIcon.RefreshMatch); }
		}

		public ShopBundle.CategoryType Category
		{
			get { return ShopBundle.CategoryType.None; }
		}

		public int Order
		{
			get { return 0; }
		}

		public InventoryItemTemplate Cost { get; protected set; }
	}
}
