/*
 * Shop button for health items whose title is localized. SetShopItem stores the item, adds the
 * click handler, sets the icon and cost text, and colours the cost from isAffordable. Localize
 * looks up item.Name through LanguageManager. It runs at setup and again on every language change,
 * which Awake subscribes to and OnDestroy unsubscribes from.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Shell;

public class HealthItemButton : MonoBehaviour, Zennolia.IShopItemButton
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
		
		LanguageManager.onChangeLanguage += OnChangeLanguage;
	}

	protected virtual void OnDestroy()
	{
		LanguageManager.onChangeLanguage -= OnChangeLanguage;
	}

	public virtual void SetShopItem(IPurchasable item, int inventoryCount, bool isAffordable, Action<Zennolia.IShopItemButton> onButton)
	{
		this.item = item;
		// Handlers are combined with +=, so repeated calls add to the earlier handlers instead of
		// replacing them, and a click invokes every one.
		this.onButton += onButton;
		this.itemIcon.sprite = item.Icon;
		
		Localize();
		
		amountText.text = string.Format("{0}", item.Cost.Amount);
		UpdateInventoryCount(inventoryCount);
		UpdateAffordability(isAffordable);
	}

	public virtual void UpdateInventoryCount(int inventoryCount)
	{
	}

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

	protected virtual void OnChangeLanguage(LanguageManager languageManager)
	{
		Localize();
	}
	
	public virtual void Localize()
	{
		// A language change can arrive before any item is set.
		if (item != null)
		{
			titleText.text = Singleton<LanguageManager>.Instance.GetTextValue(item.Name);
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
