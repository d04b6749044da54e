/*
 * Shop button for in-app purchase items, with two display modes. SetShopItem shows the localized
 * title and the IapTemplate's Cash string and hides switchText. SetSwitchShopItem hides the title
 * and amount, shows switchText and keeps the item already set. Both add the handler by removing it
 * first, so one delegate is never registered twice, but different delegates accumulate. Localize
 * runs at setup and on each language change, using the template's Name.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Shell;

namespace Zennolia
{
	public class IapItemButton : MonoBehaviour, IShopItemButton
	{
		public Button button;
		public TextMeshProUGUI titleText;
		public Image itemIcon;
		public TextMeshProUGUI amountText;
		public TextMeshProUGUI switchText;

		protected Action<IShopItemButton> onButton;

		public Button uiButton
		{
			get { return button; }
		}

		public virtual IPurchasable item { get; protected set; }

		public virtual IapTemplate itemIapTemplate { get; protected set; }

		protected virtual void Awake()
		{
			button.onClick.AddListener(OnButton);
			
			LanguageManager.onChangeLanguage += OnChangeLanguage;
		}

		public virtual void SetSwitchShopItem(int inventoryCount, bool isAffordable, Action<IShopItemButton> onButton)
		{
			// Removing before adding keeps a repeated handler registered only once.
			this.onButton -= onButton;
			this.onButton += onButton;
			// Item is not assigned here, so this reuses the item from an earlier SetShopItem, or
			// null if there was none.
			itemIapTemplate = item as IapTemplate;

			titleText.gameObject.SetActive(false);
			amountText.gameObject.SetActive(false);
			switchText.gameObject.SetActive(true);

			UpdateInventoryCount(inventoryCount);
			UpdateAffordability(isAffordable);
		}

		protected virtual void OnDestroy()
		{
			LanguageManager.onChangeLanguage -= OnChangeLanguage;
		}

		
		public virtual void SetShopItem(IPurchasable item, int inventoryCount, bool isAffordable, Action<IShopItemButton> onButton)
		{
			this.item = item;
			this.onButton -= onButton;
			this.onButton += onButton;
			this.itemIcon.sprite = item.Icon;
			this.itemIapTemplate = item as IapTemplate;
			
			Localize();
			
			// The item must be an IapTemplate, or this dereference of the null cast throws.
			amountText.text = itemIapTemplate.Cash;
			// Only switchText's visibility is set here; titleText and amountText keep whatever
			// active state they already have.
			switchText.gameObject.SetActive(false);
			UpdateInventoryCount(inventoryCount);
			UpdateAffordability(isAffordable);
		}

		public virtual void UpdateInventoryCount(int inventoryCount)
		{
		}

		/// <summary>
		/// Empty, so IAP prices are never coloured by affordability.
		/// </summary>
		public virtual void UpdateAffordability(bool isAffordable)
		{
		}

		protected virtual void OnButton()
		{
			if (onButton != null)
			{
				onButton(this);
			}
		}

		public UnityEngine.UI.Button GetButton()
		{
			return button;
		}
		
		protected virtual void OnChangeLanguage(LanguageManager languageManager)
		{
			Localize();
		}

		public virtual void Localize()
		{
			if (itemIapTemplate != null)
			{
				titleText.text = Singleton<LanguageManager>.Instance.GetTextValue(itemIapTemplate.Name);
			}
		}

		Transform IShopItemButton.transform
		{
			get { return transform; }
		}

		GameObject IShopItemButton.gameObject
		{
			get { return gameObject; }
		}
	}
}
