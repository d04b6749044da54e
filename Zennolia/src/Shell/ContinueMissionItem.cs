/*
 * Describes the purchase that continues a mission as a shop item. Its Id, Name and Description are
 * all the fixed string "continue". Its cost is the caller's amount of "crashCoin".
 */
using WyrmTale;

namespace Shell
{
	public class ContinueMissionItem : IPurchasable
	{
		public string Id
		{
			get { return "continue"; }
		}

		public string Name
		{
			get { return "continue"; }
		}

		public string Description
		{
			get { return "continue"; }
		}

		public UnityEngine.Sprite Icon { get; protected set; }

		/// <summary>
		/// The amount is used as given. The cost type is always "crashCoin".
		/// </summary>
		public ContinueMissionItem(int costAmount)
		{
			Cost = new InventoryItemTemplate("crashCoin", costAmount);
		}
		
		public ShopBundle.CategoryType Category
		{
			get { return ShopBundle.CategoryType.None; }
		}

		public int Order
		{
			get { return 0; }
		}

		public InventoryItemTemplate Cost { get; protected set;}
	}
}
