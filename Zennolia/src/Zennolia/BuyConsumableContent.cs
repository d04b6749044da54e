using System;
using Shell;
using UnityEngine;

namespace Zennolia
{
	/// <summary>
	/// Data of PopupType.BuyConsumable: a boost or bolt-on bundle, the popup's title key, the shop
	/// button it was opened from (where the bought sprite starts) and what to call when bought.
	/// </summary>
	public class BuyConsumableContent : IBundleContext
	{
		public ShopBundle shopBundle { get; protected set; }
		public string titleKey { get; protected set; }
		public RectTransform itemUI { get; protected set; }
		public PocketingContext pocketingContext { get; protected set; }
		public Action<IBundleContext> onPurchase { get; protected set; }

		public BuyConsumableContent(ShopBundle shopBundle, string titleKey, RectTransform itemUI, Action<IBundleContext> onPurchase)
		{
			this.shopBundle = shopBundle;
			this.titleKey = titleKey;
			this.itemUI = itemUI;
			this.onPurchase = onPurchase;
			pocketingContext = new PocketingContext { sourceRect = itemUI, sprite = shopBundle.Icon };
		}
	}
}
