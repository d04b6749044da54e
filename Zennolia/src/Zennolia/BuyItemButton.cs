/*
 * Drives a single buy-or-continue button that shows an item's cost icon and amount, colors the
 * amount by affordability and forwards clicks to a caller-supplied callback. Create instantiates
 * the shared prefab under an anchor. RefreshData must then be called to bind the item, label and
 * callback before clicks do anything useful. Awake subscribes to the player data service's
 * affordability event and OnDestroy unsubscribes, so the cost color follows wallet changes while
 * the button lives. A click latch lets only one callback through until RefreshData or ClearClick
 * resets it.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Zennolia
{
	/// <summary>
	/// Generic Y/N button used for buy and continue items
	/// </summary>
	public class BuyItemButton : MonoBehaviour 
	{
		public enum Mode
		{
			Buy,
			Continue,
		}

		public static BuyItemButton prefab
		{
			get { return ZennoliaController.buyItemButtonPrefab; }
		}

		[SerializeField] protected Button button;
		[SerializeField] protected LocalizationController labelLoc;
		[SerializeField] protected Image icon;
		[SerializeField] protected TextMeshProUGUI amountText;

		protected Action<Shell.IPurchasable> onButton;
		protected Shell.IPurchasable item;
		protected bool isAffordable;

		private bool isClicked; // safety to prevent scrambled triple click

		/// <summary>
		/// Returns null when no prefab is registered, so callers must check. With stretchToFit, the
		/// anchors span the whole parent and a zero sizeDelta makes the rect exactly fill it.
		/// </summary>
		public static BuyItemButton Create(Transform atAnchor, bool stretchToFit = false)
		{
			BuyItemButton buttonBaseCtrl = null;
			if (prefab != null)
			{
				GameObject go = (GameObject)GameObject.Instantiate(prefab.gameObject);
				go.transform.SetParent(atAnchor, false);
				buttonBaseCtrl = go.GetComponent<BuyItemButton>();
				if (stretchToFit)
				{
					RectTransform rt = go.GetComponent<RectTransform>();
					rt.anchorMin = Vector2.zero;
					rt.anchorMax = Vector2.one;
					rt.sizeDelta = Vector2.zero;
				}
			}

			return buttonBaseCtrl;
		}

		protected virtual void Awake()
		{
			// Removing this subscription in OnDestroy keeps the service from invoking a destroyed
			// button. The handler ignores events until RefreshData sets an item.
			Shell.ServicesManager.playerDataService.onAffordableDidChange += OnAffordableDidChange;
			button.onClick.AddListener(OnButton);
		}

		protected virtual void OnDestroy()
		{
			Shell.ServicesManager.playerDataService.onAffordableDidChange -= OnAffordableDidChange;
			button.onClick.RemoveListener(OnButton);
		}

		/// <summary>
		/// Sets visual button mode Buy/Continue
		/// Sets purchasable item
		/// </summary>
		public virtual void RefreshData(Mode mode, Shell.IPurchasable item, Action<Shell.IPurchasable> cbButton)
		{
			// Rebinding clears the click latch so the refreshed button accepts a new press.
			isClicked = false;
			this.item = item;
            this.labelLoc.keyCache = mode == Mode.Buy ? LocalizationKey.Label_Buy : LocalizationKey.Label_Continue;
			icon.sprite = ZennoliaController.GetCommonIcon(item.Cost.Item);
			amountText.text = string.Format("{0}", item.Cost.Amount);
			onButton = cbButton;

			// Called directly so the affordability flag and cost color are correct immediately,
			// rather than waiting for the next service event.
			OnAffordableDidChange();
		}

		/// <summary>
		/// Resets button clicked state, removes hang on back
		/// </summary>
		public void ClearClick()
		{
			isClicked = false;
		}

		protected virtual void OnButton()
		{
			// Repeated presses are ignored until ClearClick or RefreshData resets the latch, so
			// the sound and callback fire once.
			if (isClicked) return;
			isClicked = true;

			// play sfx
			Shell.ServicesManager.rootDispatcher.Dispatch(Shell.ShellEvent.SoundEvent, GetSoundEvent());

            if (onButton != null) onButton(item);
		}

		protected virtual void OnAffordableDidChange()
		{
			if (item != null)
			{
				// Cached here because GetSoundEvent reads it at click time.
				isAffordable = Shell.ServicesManager.playerDataService.IsAffordable(item);
				amountText.color = isAffordable ? Color.white : Color.red;
			}
		}

		protected virtual Shell.SoundEvent GetSoundEvent()
		{
			// An unaffordable or unbound item, or a cost currency other than the three listed,
			// falls through to the error sound. The callback in OnButton still runs either way.
			if (isAffordable && item != null)
			{
				switch (item.Cost.Item)
				{
					case "crashCoin": return Shell.SoundEvent.CrashCoinBuyButton;
					case "salvage": return Shell.SoundEvent.SalvageBuyButton;
					case "droidPart": return Shell.SoundEvent.DroidPartsBuyButton;
				}
			}
			return Shell.SoundEvent.Error;
		}

		public Button GetButton()
		{
			return this.button;
		}

	} // class

} // namespace
