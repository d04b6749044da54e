// Stands in for Unity IAP (UnityEngine.Purchasing): the store. Products are known once added to a
// ConfigurationBuilder; a purchase of one is answered at once, unpaid (PaymentDeclined), unless a
// payment was made for it with Store.Pay. Nothing but a test's own call pays.
using System;
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
	public enum ProductType
	{
		Consumable,
		NonConsumable,
		Subscription
	}

	public enum InitializationFailureReason
	{
		PurchasingUnavailable,
		NoProductsAvailable,
		AppNotKnown
	}

	public enum PurchaseProcessingResult
	{
		Complete,
		Pending
	}

	public interface IExtensionProvider
	{
	}

	public interface IStoreListener
	{
		void OnInitialized(IStoreController controller, IExtensionProvider extensions);
		void OnInitializeFailed(InitializationFailureReason error);
		PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
		void OnPurchaseFailed(Product product, PurchaseFailureReason reason);
	}

	public interface IStoreController
	{
		void InitiatePurchase(string productId);
	}

	public class Product
	{
		public string id { get; internal set; }
		public string receipt { get; internal set; }
	}

	public class PurchaseEventArgs
	{
		public Product purchasedProduct { get; internal set; }
	}

	public class ConfigurationBuilder
	{
		internal readonly List<string> _products = new List<string>();

		public static ConfigurationBuilder Instance()
		{
			return new ConfigurationBuilder();
		}

		public ConfigurationBuilder AddProduct(string id, ProductType type)
		{
			_products.Add(id);
			return this;
		}
	}

	public static class UnityPurchasing
	{
		public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
		{
			if (builder._products.Count == 0)
			{
				listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable);
				return;
			}
			listener.OnInitialized(new Store(listener, builder._products), null);
		}
	}

	public class Store : IStoreController
	{
		static readonly HashSet<string> _paid = new HashSet<string>();

		readonly IStoreListener _listener;
		readonly List<string> _products;

		internal Store(IStoreListener listener, List<string> products)
		{
			_listener = listener;
			_products = products;
		}

		/// <summary>Pays for one purchase of the product, as a buyer at the store would.</summary>
		public static void Pay(string productId)
		{
			_paid.Add(productId);
		}

		public void InitiatePurchase(string productId)
		{
			var product = new Product { id = productId };
			if (!_products.Contains(productId))
			{
				_listener.OnPurchaseFailed(product, PurchaseFailureReason.ProductUnavailable);
			}
			else if (!_paid.Remove(productId))
			{
				_listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
			}
			else
			{
				product.receipt = "{\"Store\":\"stand-in\",\"TransactionID\":\"" + Guid.NewGuid().ToString("N") + "\",\"Payload\":\"" + productId + "\"}";
				_listener.ProcessPurchase(new PurchaseEventArgs { purchasedProduct = product });
			}
		}
	}
}
