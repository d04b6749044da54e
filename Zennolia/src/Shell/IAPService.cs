/*
 * Loads the "iap" product list from the ShopData text resource, registers each product with Unity
 * IAP as a consumable and starts purchasing. Listeners get the list when loading ends, or at once
 * if they subscribe later. A purchase keeps its success and fail callbacks in fields, so only one
 * can be pending at a time. The store answers through ProcessPurchase or OnPurchaseFailed.
 * ProcessPurchase sends the receipt to the server and, on a successful status, applies the
 * returned player data. Both paths end in Finish, which clears the pending callbacks before
 * calling one of them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;
using WyrmTale;

namespace Shell
{
	/// <summary>
	/// Sells crash coins through the platform store. The products are the "iap" list of the shop
	/// data; a purchase that the store completes is granted only once the server has checked its
	/// receipt.
	/// </summary>
	public class IAPService : BaseService, IIAPService, IStoreListener
	{
		public const string kShopDataPath = "ShopData";

		protected List<IapTemplate> _items;
		protected IStoreController _store;
		/// <summary>
		/// Holds the subscribers added through ListenForPurchaseItems; StartService raises it once
		/// the list is built.
		/// </summary>
		protected event Action<IList<IapTemplate>> _onItemsUpdated;
		/// <summary>
		/// A non-null value marks a purchase in flight; only Finish clears it.
		/// </summary>
		protected Action<PlayerChange> _success;
		protected Action<PurchaseFailureReason> _fail;

		public override IEnumerator StartService()
		{
			var items = new List<IapTemplate>();
			var builder = ConfigurationBuilder.Instance();
			TextAsset asset = Resources.Load<TextAsset>(kShopDataPath);
			// A missing resource leaves the list empty, but purchasing is still initialized.
			if (asset != null)
			{
				foreach (JSON json in new JSON(asset.text).ToArray<JSON>("iap"))
				{
					IapTemplate item = (IapTemplate)json;
					items.Add(item);
					builder.AddProduct(item.TemplateId, ProductType.Consumable);
				}
			}
			// Initialization finishes later through OnInitialized; until _store is set, Purchase
			// fails with PurchasingUnavailable.
			UnityPurchasing.Initialize(this, builder);
			_items = items;
			if (_onItemsUpdated != null)
			{
				_onItemsUpdated(_items);
			}
			yield return null;
			serviceStartProgress = 1f;
		}

		/// <summary>
		/// A listener added after StartService gets the current list at once; one added before
		/// hears it when loading ends.
		/// </summary>
		public void ListenForPurchaseItems(Action<IList<IapTemplate>> listener)
		{
			_onItemsUpdated += listener;
			if (_items != null)
			{
				listener(_items);
			}
		}

		public void UnlistenForPurchaseItems(Action<IList<IapTemplate>> listener)
		{
			_onItemsUpdated -= listener;
		}

		public void Purchase(string templateId, Action wait, Action<PlayerChange> success, Action<PurchaseFailureReason> fail)
		{
			if (_store == null)
			{
				fail(PurchaseFailureReason.PurchasingUnavailable);
				return;
			}
			// A second call while one purchase is pending is refused, and the pending callbacks
			// are left in place.
			if (_success != null)
			{
				fail(PurchaseFailureReason.ExistingPurchasePending);
				return;
			}
			_success = success;
			_fail = fail;
			if (wait != null)
			{
				wait();
			}
			_store.InitiatePurchase(templateId);
		}

		public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
		{
			_store = controller;
		}

		public void OnInitializeFailed(InitializationFailureReason error)
		{
			Debug.LogWarning("[IAPService] The store did not start: " + error);
		}

		/// <summary>
		/// The store took the payment: the server checks the receipt and grants the product.
		/// </summary>
		public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
		{
			// The product is granted only from the server reply; the player data update comes from
			// its "player" object.
			Network.Instance.Post("purchase", new JSON { {"productId", e.purchasedProduct.id}, {"receipt", e.purchasedProduct.receipt} }, (result, response) =>
			{
				// A request that does not reach the server counts as UnknownNetworkError, so it
				// takes the failure branch below.
				var status = result ? NetworkUtil.StringToStatus(response.ToString("status", string.Empty)) : ResponseStatus.UnknownNetworkError;
				if (status == ResponseStatus.Successful)
				{
					Finish(null, ServicesManager.playerDataService.UpdatePlayerData(response.ToJSON("player")));
				}
				else
				{
					// Every outcome other than a successful status reaches the caller as
					// SignatureInvalid.
					Finish(PurchaseFailureReason.SignatureInvalid, null);
				}
			});
			return PurchaseProcessingResult.Complete;
		}

		public void OnPurchaseFailed(Product product, PurchaseFailureReason reason)
		{
			Finish(reason, null);
		}

		protected void Finish(PurchaseFailureReason? reason, PlayerChange change)
		{
			// The callbacks are copied and the fields cleared before either is called, so that
			// callback can start a new purchase.
			Action<PlayerChange> success = _success;
			Action<PurchaseFailureReason> fail = _fail;
			_success = null;
			_fail = null;
			if (reason.HasValue)
			{
				fail(reason.Value);
			}
			else
			{
				success(change);
			}
		}
	}
}
