/*
 * Contract for a shop item button. Its transform and gameObject match Component's own members, so
 * a MonoBehaviour satisfies them with no extra code.
 */
using System;
using Shell;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Purchasing;

namespace Zennolia
{
	public interface IShopItemButton
	{
		Transform transform { get; }
		GameObject gameObject { get; }
		IPurchasable item { get; }

		/// <summary>
		/// Supplies the item, the inventory count, whether it is affordable, and the click
		/// callback; the Update methods change the count or affordability later.
		/// </summary>
		void SetShopItem ( IPurchasable item, int inventoryCount, bool isAffordable, Action<IShopItemButton> onButton );
		void UpdateAffordability ( bool isAffordable );
		void UpdateInventoryCount ( int inventoryCount );

		Button uiButton { get; }
	}
}
