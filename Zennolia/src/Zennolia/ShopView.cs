using System;
using System.Collections.Generic;
using Shell;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Zennolia
{
	/// <summary>
	/// The shop site: one panel of item buttons per shop category in a scroll view, and the
	/// player's currencies. Taps go out through onItemButton; counts and affordability are asked
	/// of the mediator through getInventoryCount and isAffordable.
	/// </summary>
	public class ShopView : SiteView
	{
		/// <summary>
		/// A category's panel: the buttons of its items are made from itemPrefab under root.
		/// </summary>
		[Serializable]
		public class ShopPanel
		{
			public ShopBundle.CategoryType category;
			public RectTransform root;
			public GameObject itemPrefab;
			[NonSerialized]
			public List<IShopItemButton> buttons = new List<IShopItemButton>();
		}

		public ScrollRect scrollRect;
		public Animation _animation;
		public ShopPanel[] panels = new ShopPanel[0];
		/// <summary>
		/// Covers the droid packs until the droid shop is unlocked.
		/// </summary>
		public GameObject droidShopLock;
		public TextMeshProUGUI crashCoinText;
		public TextMeshProUGUI salvageText;

		public Action<IShopItemButton> onItemButton;
		public Func<IPurchasable, int> getInventoryCount;
		public Func<IPurchasable, bool> isAffordable;

		protected ShopPanel FindPanel(ShopBundle.CategoryType category)
		{
			return Array.Find(panels, panel => panel.category == category);
		}

		public Component GetShopPanel(ShopBundle.CategoryType category)
		{
			ShopPanel panel = FindPanel(category);
			return panel != null ? panel.root : null;
		}

		public void ClearShopPanel(ShopBundle.CategoryType category)
		{
			ShopPanel panel = FindPanel(category);
			if (panel == null)
			{
				return;
			}
			foreach (IShopItemButton button in panel.buttons)
			{
				Destroy(button.gameObject);
			}
			panel.buttons.Clear();
		}

		/// <summary>
		/// A button for the item at the end of its category's panel; null when the shop has no
		/// panel for the category.
		/// </summary>
		public IShopItemButton Add(IPurchasable item)
		{
			ShopPanel panel = FindPanel(item.Category);
			if (panel == null || panel.itemPrefab == null)
			{
				return null;
			}
			GameObject go = Instantiate(panel.itemPrefab);
			go.SetActive(true);
			go.transform.SetParent(panel.root, false);
			IShopItemButton button = go.GetComponent<IShopItemButton>();
			button.SetShopItem(item, GetInventoryCount(item), IsAffordable(item), OnItemButton);
			panel.buttons.Add(button);
			return button;
		}

		public void UpdateInventoryCounts()
		{
			foreach (ShopPanel panel in panels)
			{
				foreach (IShopItemButton button in panel.buttons)
				{
					button.UpdateInventoryCount(GetInventoryCount(button.item));
				}
			}
		}

		public void SetDroidShopUnlocked(bool unlocked)
		{
			if (droidShopLock != null)
			{
				droidShopLock.SetActive(!unlocked);
			}
			Component droidPanel = GetShopPanel(ShopBundle.CategoryType.Droid);
			if (droidPanel != null)
			{
				droidPanel.gameObject.SetActive(unlocked);
			}
		}

		public void UpdatePlayerCurrency(IPlayerDataService playerDataService)
		{
			if (crashCoinText != null)
			{
				crashCoinText.text = playerDataService.GetTotalCrashCoin().ToString("N0");
			}
			if (salvageText != null)
			{
				salvageText.text = playerDataService.GetTotalSalvage().ToString("N0");
			}
			foreach (ShopPanel panel in panels)
			{
				foreach (IShopItemButton button in panel.buttons)
				{
					button.UpdateAffordability(IsAffordable(button.item));
				}
			}
		}

		protected int GetInventoryCount(IPurchasable item)
		{
			return getInventoryCount != null ? getInventoryCount(item) : 0;
		}

		protected bool IsAffordable(IPurchasable item)
		{
			return isAffordable == null || isAffordable(item);
		}

		protected void OnItemButton(IShopItemButton button)
		{
			if (onItemButton != null)
			{
				onItemButton(button);
			}
		}
	}
}
