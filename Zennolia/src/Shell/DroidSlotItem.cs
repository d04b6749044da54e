/*
 * Describes buying extra droid slots as a shop item, filed under the DroidSlot category. The cost
 * is the caller's amount of "crashCoin", and the icon is the common droid-slot icon.
 */
using WyrmTale;

namespace Shell
{
	public class DroidSlotItem : IPurchasable
	{
		public string Id
		{
			get { return "droidslot"; }
		}

		public string Name
		{
			get { return "droidslot"; }
		}

		public string Description
		{
			get { return "droidslot"; }
		}

		public UnityEngine.Sprite Icon { get; protected set; }

		public DroidSlotItem(int costAmount)
		{
			Cost = new InventoryItemTemplate("crashCoin", costAmount);
			// The icon is looked up once here and kept. It is not fetched again on each read.
			Icon = Zennolia.ZennoliaController.GetCommonIcon(Zennolia.CommonIcon.DroidSlots);
		}

		public ShopBundle.CategoryType Category
		{
			get { return ShopBundle.CategoryType.DroidSlot; }
		}

		public int Order
		{
			get { return 0; }
		}

		public InventoryItemTemplate Cost { get; protected set; }
	}
}
