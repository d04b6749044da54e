/*
 * Shop button for an item that must be a DroidRotationTemplate. SetShopItem stores the item and
 * click handler, then fills in the icon, the title localization key, the cost amount and the cost
 * currency icon. Affordability is not taken from the isAffordable argument: it is asked of the
 * player data service, both at setup and whenever the service raises onAffordableDidChange. Awake
 * wires the click and that event, and Ondestroy unwires both, so the two must stay paired.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Shell;

public class DroidPackItemButton : MonoBehaviour, Zennolia.IShopItemButton
{
	public Button button;
	public LocalizationController titleTextLoc;
	public Image itemIcon;
	public Image amountIcon;
	public TextMeshProUGUI amountText;
	public RectTransform badgeAnchor;
	protected Action<Zennolia.IShopItemButton> onButton;

	public Button uiButton
	{
		get { return button; }
	}

	public virtual IPurchasable item { get; protected set; }

	public virtual DroidRotationTemplate itemDroidPack { get; protected set; }

	protected virtual void Awake()
	{
		button.onClick.AddListener(OnButton);
		ServicesManager.playerDataService.onAffordableDidChange += OnAffordableDidChange;
	}

	/// <summary>
	/// Unity calls this message; it only forwards to the virtual Ondestroy so subclasses can extend
	/// the cleanup.
	/// </summary>
	void OnDestroy()
	{
		Ondestroy();
	}

	protected virtual void Ondestroy()
	{
		button.onClick.RemoveListener(OnButton);
		ServicesManager.playerDataService.onAffordableDidChange -= OnAffordableDidChange;
	}

	public virtual void SetShopItem(IPurchasable item, int inventoryCount, bool isAffordable, Action<Zennolia.IShopItemButton> onButton)
	{
		this.item = item;
		// Each call replaces the previously set handler.
		this.onButton = onButton;
		this.itemIcon.sprite = item.Icon;
		// The next line reads typeKey from this cast, so an item that is not a
		// DroidRotationTemplate throws there.
		this.itemDroidPack = item as DroidRotationTemplate;
		this.titleTextLoc.keyCache = this.itemDroidPack.typeKey;
		amountText.text = string.Format("{0}", item.Cost.Amount);
		amountIcon.sprite = Zennolia.ZennoliaController.GetCommonIcon(item.Cost.Item);
		UpdateInventoryCount(inventoryCount);
		// Colours the price from the service's current answer rather than from isAffordable.
		OnAffordableDidChange();
	}

	public virtual void UpdateInventoryCount(int inventoryCount)
	{
	}

	public virtual void UpdateAffordability(bool isAffordable)
	{
		// White when the player can pay, red when not.
		amountText.color = isAffordable ? Color.white : Color.red;
	}

	protected virtual void OnButton()
	{
		if (onButton != null)
		{
			onButton(this);
		}
	}

	protected virtual void OnAffordableDidChange()
	{
		// The service event can fire before SetShopItem has assigned an item, so nothing is
		// coloured until then.
		if (item != null)
		{
			UpdateAffordability(ServicesManager.playerDataService.IsAffordable(item));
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
