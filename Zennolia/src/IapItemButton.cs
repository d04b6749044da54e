/*
 * Shop button for an in-app purchase item. It fills its title, icon and cash text from the item's
 * IapTemplate and passes itself to the registered callback when clicked.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

using Zennolia;
using Shell;

public class IapItemButton : MonoBehaviour, IShopItemButton {
	public Button button;
	public TextMeshProUGUI titleText;
	public Image itemIcon;
	public TextMeshProUGUI amountText;

	public virtual IPurchasable item { get; protected set; }
	public virtual IapTemplate itemIapTemplate { get; protected set; }
	protected Action<IShopItemButton> onButton;

	protected virtual void Awake() {
		button.onClick.AddListener(OnButton);
	}

	public virtual void SetShopItem(IPurchasable item, int inventoryCount,bool isAffordable, Action<IShopItemButton> onButton) {
		this.item = item;
		// Removing before adding keeps repeated calls with the same callback from firing it twice.
		this.onButton -= onButton;
		this.onButton += onButton;
		itemIcon.sprite = item.Icon;
		itemIapTemplate = item as IapTemplate;
		titleText.text = Singleton<LanguageManager>.Instance.GetTextValue(itemIapTemplate.Name);
		amountText.text = itemIapTemplate.Cash;

		UpdateInventoryCount(inventoryCount);
		UpdateAffordability(isAffordable);
	}

	/// <summary>
	/// Empty hooks that subclasses can override to show stock and affordability.
	/// </summary>
	public virtual void UpdateInventoryCount(int inventoryCount) {
	}

	public virtual void UpdateAffordability(bool isAffordable) {
	}

	protected virtual void OnButton() {
		if (onButton != null) {
			onButton(this);
		}
	}

	/// <summary>
	/// Explicit implementations expose the component's transform and gameObject through
	/// IShopItemButton.
	/// </summary>
	Transform IShopItemButton.transform
	{
		get {
			return transform;
		}
	}

	GameObject IShopItemButton.gameObject
	{
		get {
			return this.gameObject;
		}
	}
}
