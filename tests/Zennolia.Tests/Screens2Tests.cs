using System;
using System.Collections.Generic;
using System.Linq;
using Shell;
using strange.extensions.dispatcher.eventdispatcher.api;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using WyrmTale;
using Xunit;

namespace Zennolia.Tests
{
	public class Screens2Tests
	{
		/// <summary>
		/// Clears the start flag that a boot of an earlier test left set (its setter is protected).
		/// </summary>
		class ServicesManagerStatics : ServicesManager
		{
			public static void Clear()
			{
				servicesDidStart = false;
			}
		}

		static GameObject _root;

		/// <summary>
		/// Creates the root GameObject as the first scene does and runs until the services have
		/// started.
		/// </summary>
		static IEventDispatcher Boot()
		{
			EngineLoop.Reset();
			ServicesManagerStatics.Clear();
			_root = new GameObject("RootContextView", typeof(RootContextView));
			Assert.True(EngineLoop.RunUntil(() => ServicesManager.servicesDidStart, 200));
			EngineLoop.Step();
			return RootContextView.rootContext.dispatcher;
		}

		/// <summary>
		/// Changes the player's profile on the server and folds the reply in, as the player data
		/// service does with every answer.
		/// </summary>
		static void ServerUpdate(string player)
		{
			Network.Instance.Post("update", new JSON { { "player", new JSON(player) } }, (ok, response) => ServicesManager.playerDataService.HandlePlayerUpdated(response));
		}

		/// <summary>
		/// A component on a new inactive GameObject under parent, so its fields are set before it
		/// wakes; Wake activates it as a scene load does.
		/// </summary>
		static T Add<T>(Transform parent, string name = null) where T : Component
		{
			var go = new GameObject(name ?? typeof(T).Name, typeof(RectTransform));
			go.SetActive(false);
			go.transform.SetParent(parent, false);
			return go.AddComponent<T>();
		}

		static T Wake<T>(T component) where T : Component
		{
			component.gameObject.SetActive(true);
			return component;
		}

		static GameObject Child(Transform parent, string name)
		{
			var go = new GameObject(name, typeof(RectTransform));
			go.transform.SetParent(parent, false);
			return go;
		}

		static Button NewButton(Transform parent, string name = "button")
		{
			return Wake(Add<Button>(parent, name));
		}

		static TextMeshProUGUI NewText(Transform parent, string name = "text")
		{
			return Wake(Add<TextMeshProUGUI>(parent, name));
		}

		static Image NewImage(Transform parent, string name = "image")
		{
			return Wake(Add<Image>(parent, name));
		}

		static LocalizationController NewLabel(Transform parent, string name = "label")
		{
			var text = NewText(parent, name);
			return text.gameObject.AddComponent<LocalizationController>();
		}

		static void Click(Button button)
		{
			button.OnPointerClick(new PointerEventData());
		}

		/// <summary>
		/// An inactive template of a widget, as a prefab asset is.
		/// </summary>
		static T Prefab<T>(Action<T> build) where T : Component
		{
			var go = new GameObject(typeof(T).Name, typeof(RectTransform));
			go.SetActive(false);
			T component = go.AddComponent<T>();
			build(component);
			return component;
		}

		static RectTransform Place(RectTransform rt, float top, float height)
		{
			rt.anchorMin = new Vector2(0.5f, 1f);
			rt.anchorMax = new Vector2(0.5f, 1f);
			rt.pivot = new Vector2(0.5f, 1f);
			rt.sizeDelta = new Vector2(100f, height);
			rt.anchoredPosition = new Vector2(0f, -top);
			return rt;
		}

		static List<object> Record(IEventDispatcher dispatcher, params object[] keys)
		{
			var events = new List<object>();
			foreach (object key in keys)
			{
				object k = key;
				dispatcher.AddListener(k, evt => events.Add(evt.data ?? k));
			}
			return events;
		}

		static ShopView NewShopView()
		{
			var view = Add<ShopView>(_root.transform);
			var viewport = Child(view.transform, "viewport").GetComponent<RectTransform>();
			Place(viewport, 0f, 500f);
			var content = Place(Child(viewport, "content").GetComponent<RectTransform>(), 0f, 2000f);
			view.scrollRect = view.gameObject.AddComponent<ScrollRect>();
			view.scrollRect.viewport = viewport;
			view.scrollRect.content = content;
			view._animation = view.gameObject.AddComponent<Animation>();
			var iap = Prefab<IapItemButton>(b =>
			{
				b.button = NewButton(b.transform);
				b.titleText = NewText(b.transform, "title");
				b.itemIcon = NewImage(b.transform);
				b.amountText = NewText(b.transform, "amount");
				b.switchText = NewText(b.transform, "switch");
			});
			var salvage = Prefab<SalvageItemButton>(b =>
			{
				b.button = NewButton(b.transform);
				b.titleText = NewText(b.transform, "title");
				b.itemIcon = NewImage(b.transform);
				b.amountIcon = NewImage(b.transform, "cost icon");
				b.amountText = NewText(b.transform, "amount");
			});
			var consumable = Prefab<ConsumableItemButton>(b =>
			{
				b.button = NewButton(b.transform);
				b.titleTextLoc = NewLabel(b.transform, "title");
				b.itemIcon = NewImage(b.transform);
				b.crashCoinIcon = Child(b.transform, "crash coin icon");
				b.salvageIcon = Child(b.transform, "salvage icon");
				b.costText = NewText(b.transform, "cost");
				b.inventoryText = NewText(b.transform, "count");
				b.shopPane = Child(b.transform, "shop pane");
				b.titlePane = Child(b.transform, "title pane");
				b.selector = Child(b.transform, "selector");
			});
			var droidPack = Prefab<DroidPackItemButton>(b =>
			{
				b.button = NewButton(b.transform);
				b.titleTextLoc = NewLabel(b.transform, "title");
				b.itemIcon = NewImage(b.transform);
				b.amountIcon = NewImage(b.transform, "cost icon");
				b.amountText = NewText(b.transform, "amount");
				b.badgeAnchor = Child(b.transform, "badge").GetComponent<RectTransform>();
			});
			var panels = new List<ShopView.ShopPanel>();
			float top = 0f;
			foreach (var entry in new (ShopBundle.CategoryType, GameObject)[] {
				(ShopBundle.CategoryType.CrashCoin, iap.gameObject), (ShopBundle.CategoryType.Droid, droidPack.gameObject),
				(ShopBundle.CategoryType.Boost, consumable.gameObject), (ShopBundle.CategoryType.BoltOn, consumable.gameObject),
				(ShopBundle.CategoryType.Salvage, salvage.gameObject) })
			{
				var root = Place(Child(content, entry.Item1.ToString()).GetComponent<RectTransform>(), top, 400f);
				panels.Add(new ShopView.ShopPanel { category = entry.Item1, root = root, itemPrefab = entry.Item2 });
				top += 400f;
			}
			view.panels = panels.ToArray();
			view.crashCoinText = NewText(view.transform, "crash coins");
			view.salvageText = NewText(view.transform, "salvage");
			return Wake(view);
		}

		// Job 15
		[Fact]
		public void ShopSiteFillsItsPanelsSellsForCurrencyRefusesUnpaidStorePurchasesAndScrollsToBookmarks()
		{
			var dispatcher = Boot();
			ServerUpdate("{\"freeCrashCoin\":20,\"freeSalvage\":100,\"flags\":{}}");
			ServicesManager.playerDataService.SetFlag(TutorialFlags.DroidShopUnlocked, true);
			var view = NewShopView();
			Func<ShopBundle.CategoryType, List<IShopItemButton>> buttons = category => view.panels.First(p => p.category == category).buttons;

			Assert.Equal(new[] { "$0.99", "$4.99" }, buttons(ShopBundle.CategoryType.CrashCoin).Select(b => ((IapItemButton)b).amountText.text));
			Assert.Equal(2, buttons(ShopBundle.CategoryType.Salvage).Count);
			Assert.Single(buttons(ShopBundle.CategoryType.Boost));
			Assert.Single(buttons(ShopBundle.CategoryType.BoltOn));
			var droidPacks = buttons(ShopBundle.CategoryType.Droid).Cast<DroidPackItemButton>().ToList();
			Assert.Equal(new[] { DroidShopId.Build, DroidShopId.Premium }, droidPacks.Select(b => b.itemDroidPack.Type));
			Assert.NotNull(droidPacks[0].badgeAnchor.GetComponentInChildren<NotificationBadge>());
			Assert.Equal(TutorialTargets.DroidPackButton, droidPacks[1].GetComponent<TutorialTarget>().target);
			Assert.True(view.GetShopPanel(ShopBundle.CategoryType.Droid).gameObject.activeSelf);

			// Buying salvage for crash coin: the popup's buy button hands the bundle back.
			var events = Record(dispatcher, PopupType.BuyItem, PopupType.Loading, PopupType.ErrorMessage, ShopEvent.RequestDone, ZennoliaRequest.Pocketing);
			var salvageButton = (SalvageItemButton)buttons(ShopBundle.CategoryType.Salvage)[0];
			Assert.Equal("10", salvageButton.amountText.text);
			Click(salvageButton.button);
			var buyItem = Assert.IsType<BuyItemContent>(events.Single());
			buyItem.onPurchase(buyItem);
			Assert.Equal(new object[] { buyItem, ShopEvent.RequestDone, ShopEvent.RequestDone, buyItem.pocketingContext }, events);
			Assert.Equal(10, ServicesManager.playerDataService.GetTotalCrashCoin());
			Assert.Equal(600, ServicesManager.playerDataService.GetTotalSalvage());

			// A store purchase that nobody paid for is refused, and a payment the server cannot
			// check is refused too; the coins stay as they were.
			events.Clear();
			var iapButton = (IapItemButton)buttons(ShopBundle.CategoryType.CrashCoin)[0];
			Click(iapButton.button);
			Assert.Equal(ShopEvent.RequestDone, events[0]);
			Assert.Equal(ShopEvent.RequestDone, events[1]);
			Assert.Contains(PurchaseFailureReason.PaymentDeclined.ToString(), Assert.IsType<ErrorMessageContent>(events[2]).message);
			events.Clear();
			Store.Pay("crashcoins_100");
			Click(iapButton.button);
			Assert.Contains(PurchaseFailureReason.SignatureInvalid.ToString(), Assert.IsType<ErrorMessageContent>(events.Last()).message);
			Assert.Equal(10, ServicesManager.playerDataService.GetTotalCrashCoin());

			// A bookmark scrolls to its panel; the next entry keeps that place and plays the entry
			// sound once, the one after starts at the top.
			var sounds = Record(dispatcher, ShellEvent.SoundEvent);
			dispatcher.Dispatch(ZennoliaRequest.GoToBookmark, Bookmark.ShoppingForDroids);
			Assert.Equal(1f - 400f / 1500f, view.scrollRect.normalizedPosition.y, 3);
			dispatcher.Dispatch(ZennoliaRequest.Transition, SiteType.Shop);
			Assert.Equal(1f - 400f / 1500f, view.scrollRect.normalizedPosition.y, 3);
			dispatcher.Dispatch(ZennoliaRequest.GoToBookmark, Bookmark.ShoppingForSalvage);
			Assert.Equal(0f, view.scrollRect.normalizedPosition.y, 3);
			dispatcher.Dispatch(ZennoliaRequest.Transition, SiteType.Shop);
			dispatcher.Dispatch(ZennoliaRequest.Transition, SiteType.Shop);
			Assert.Equal(1f, view.scrollRect.normalizedPosition.y, 3);
			Assert.Equal(new object[] { SoundEvent.ShopEntry }, sounds);
			Assert.Empty(EngineLoop.exceptions);
		}
	}
}
