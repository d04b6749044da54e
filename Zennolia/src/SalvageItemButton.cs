/*
 * Shop button for salvage items. SetShopItem replaces the click handler, shows item.Name as the
 * title without a localization lookup, writes the cost amount and colours it from the isAffordable
 * argument. Clicking passes this button to the stored handler, if any.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Shell;

public class SalvageItemButton : MonoBehaviour, Zennolia.IShopItemButton
{
	public Button button;
	public TextMeshProUGUI titleText;
	public Image itemIcon;
	public Image amountIcon;
	public TextMeshProUGUI amountText;
	protected Action<Zennolia.IShopItemButton> onButton;

	public Button uiButton
	{
		get { return button; }
	}

	public virtual IPurchasable item { get; protected set; }

	protected virtual void Awake()
	{
		button.onClick.AddListener(OnButton);
	}

	public virtual void SetShopItem(IPurchasable item, int inventoryCount, bool isAffordable, Action<Zennolia.IShopItemButton> onButton)
	{
		this.item = item;
		// Each call replaces the previously set handler.
		this.onButton = onButton;
		this.itemIcon.sprite = item.Icon;
		this.titleText.text = item.Name;
		amountText.text = string.Format("{0}", item.Cost.Amount);
		UpdateInventoryCount(inventoryCount);
		UpdateAffordability(isAffordable);
	}

	public virtual void UpdateInventoryCount(int inventoryCount)
	{
	}

	/// <summary>
	/// Only the price text changes colour: white when affordable, red otherwise.
	/// </summary>
	public virtual void UpdateAffordability(bool isAffordable)
	{
		amountText.color = isAffordable ? Color.white : Color.red;
	}

	protected virtual void OnButton()
	{
		if (onButton != null)
		{
			onButton(this);
		}
	}

	Transform Zennolia.IShopItemButton.transform
	{
		get { return transform; }
	}

	GameObject Zennolia.IShopItemButton.gameObject
	{
		get { return gameObject; }
	}
}
