using System;
using Shell;
using UnityEngine;

namespace Zennolia
{
	/// <summary>
	/// Data of PopupType.BuyItem: a bundle to buy, where its sprite flies to once bought, and what
	/// to call with this content when the player buys it.
	/// </summary>
	public class BuyItemContent : IBundleContext
	{
		public ShopBundle shopBundle { get; protected set; }
		public RectTransform pocketDestination { get; protected set; }
		public PocketingContext pocketingContext { get; set; }
		public Action<IBundleContext> onPurchase { get; protected set; }

		public BuyItemContent(ShopBundle shopBundle, RectTransform pocketDestination, Action<IBundleContext> onPurchase)
		{
			this.shopBundle = shopBundle;
			this.pocketDestination = pocketDestination;
			this.onPurchase = onPurchase;
			pocketingContext = new PocketingContext { sprite = shopBundle.Icon };
		}
	}
}
