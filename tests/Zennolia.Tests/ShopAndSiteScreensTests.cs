/*
 * Runs the game's shop, ranking, ships, droid lab, compare, inbox, cross-device and focus screens
 * under xUnit, with no scene loaded. Boot resets the engine loop and services and creates the root
 * context; ServerUpdate then writes a profile on the test game server and folds the reply into the
 * player data service. The builders put each view's parts on inactive GameObjects, set the fields,
 * then wake them. Tests act through Click, dispatcher events and EngineLoop.Step, and read what
 * the dispatcher sent through Record. State shared across tests is the static root, the prefab
 * counter, Resources prefabs that are filled only once, and the device table of the cross-device
 * server.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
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
	/// <summary>
	/// The static fields below carry over between tests, which works because xUnit runs the tests
	/// of one class one after another. Each test calls Boot first, and Boot replaces the root and
	/// the service state left by the previous test.
	/// </summary>
	public class ShopAndSiteScreensTests
	{
		/// <summary>
		/// Clears the start flag that a boot of an earlier test left set (its setter is protected).
		/// </summary>
		class ServicesManagerStatics : ServicesManager
		{
			/// <summary>
			/// Inheriting from ServicesManager is what gives access to the protected static setter.
			/// Boot calls this before it builds a new root. Without it, RunUntil would see the flag
			/// still true from an earlier boot and return before this boot's services exist.
			/// </summary>
			public static void Clear()
			{
				servicesDidStart = false;
			}
		}

		/// <summary>
		/// Root GameObject of the latest Boot. SetRootField, the view builders and the
		/// ZennoliaController lookups read it, so any of them must come after Boot in the same
		/// test.
		/// </summary>
		static GameObject _root;

		/// <summary>
		/// Creates the root GameObject as the first scene does on a device with no earlier
		/// session (a new player) and runs until the services have started.
		/// </summary>
		static IEventDispatcher Boot()
		{
			// The loop is reset before any GameObject of this test exists, so the root and every
			// view below are created on a fresh loop.
			EngineLoop.Reset();
			ServicesManagerStatics.Clear();
			// A null client token makes this boot sign in as a new player. The token it gets back
			// is the one that ServerUpdate, OtherPlayer and the cross-device test later send.
			Network.Instance.clientToken = null;
			_root = new GameObject("RootContextView", typeof(RootContextView));
			// Waits at most 200 frames and fails the test if the services have not started by
			// then. One more frame runs after the flag turns true, before the dispatcher is
			// returned.
			Assert.True(EngineLoop.RunUntil(() => ServicesManager.servicesDidStart, 200));
			EngineLoop.Step();
			return RootContextView.rootContext.dispatcher;
		}

		/// <summary>
		/// Sets the player's profile on the server, as only a test can, and folds the reply in, as
		/// the player data service does with every answer.
		/// </summary>
		static void ServerUpdate(string player)
		{
			// Fund takes the current token, so this only works after Boot. The profile strings are
			// partial: only the fields a test lists are sent, for example {"deleted":[7]} in the
			// ships test. Passing the reply to HandlePlayerUpdated is how the screens see new
			// coins, inventory or flags.
			ServicesManager.playerDataService.HandlePlayerUpdated(new JSON(GameServer.Fund(Network.Instance.clientToken, player)));
		}

		/// <summary>
		/// A component on a new inactive GameObject under parent, so its fields are set before it
		/// wakes; Wake activates it as a scene load does.
		/// </summary>
		static T Add<T>(Transform parent, string name = null) where T : Component
		{
			var go = new GameObject(name ?? typeof(T).Name, typeof(RectTransform));
			// The GameObject is switched off before the component is added, so T's Awake and
			// OnEnable are held back until Wake. Callers can therefore assign button, frame and
			// the like first. SetParent with false keeps the default local layout under the
			// parent.
			go.SetActive(false);
			go.transform.SetParent(parent, false);
			return go.AddComponent<T>();
		}

		static T Wake<T>(T component) where T : Component
		{
			// Activating runs the component's Awake and OnEnable at once, with the fields assigned
			// since Add already in place. Start follows on a later frame step.
			component.gameObject.SetActive(true);
			return component;
		}

		static GameObject Child(Transform parent, string name)
		{
			// Unlike Add, the child is active from the start, because plain containers such as
			// frames, anchors and selectors have nothing to set before they wake.
			var go = new GameObject(name, typeof(RectTransform));
			go.transform.SetParent(parent, false);
			return go;
		}

		static Button NewButton(Transform parent, string name = "button")
		{
			// The New helpers wake their component at once, because a Button, text or image needs
			// no field set before it starts.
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
			// The localization component sits on the same GameObject as the text. That is why
			// tests read a localized title through GetComponent<TextMeshProUGUI>().text, or its
			// key through keyCache.
			return text.gameObject.AddComponent<LocalizationController>();
		}

		static void Click(Button button)
		{
			// Calls the button's own pointer-click handler directly, so no raycast or EventSystem
			// is needed to fire its onClick listeners.
			button.OnPointerClick(new PointerEventData());
		}

		static int _prefabCount;

		/// <summary>
		/// A new prefab asset of a widget (a template that is not in the scene), built by build.
		/// </summary>
		static T Prefab<T>(Action<T> build) where T : Component
		{
			// The counter is incremented before the path is built, so every call loads a different
			// asset path and no two builds change the same prefab. For example, the first call for
			// CountdownTimer asks for "Prefabs/CountdownTimer 1". The counter is never reset, so
			// numbers keep rising across tests.
			T component = Resources.Load<T>("Prefabs/" + typeof(T).Name + " " + ++_prefabCount);
			// The RectTransform goes on before build runs, so the children that build adds with
			// SetParent sit under a UI transform, as they do in the scene.
			component.gameObject.AddComponent<RectTransform>();
			build(component);
			return component;
		}

		static RectTransform Place(RectTransform rt, float top, float height)
		{
			// Anchors and pivot all sit at the top centre, so anchoredPosition (0, -top) puts the
			// rect's top edge top units below the parent's top edge. For example, Place(rt, 400,
			// 400) gives a 100-by-400 rect that spans 400 to 800 below the parent's top.
			rt.anchorMin = new Vector2(0.5f, 1f);
			rt.anchorMax = new Vector2(0.5f, 1f);
			rt.pivot = new Vector2(0.5f, 1f);
			rt.sizeDelta = new Vector2(100f, height);
			rt.anchoredPosition = new Vector2(0f, -top);
			return rt;
		}

		static List<object> Record(IEventDispatcher dispatcher, params object[] keys)
		{
			// Each listener adds the event's data or, when the data is null, the key itself. A
			// dispatch of PopupType.ShipRepair with no data is recorded as PopupType.ShipRepair,
			// while a popup dispatched with content is recorded as that content. The list keeps
			// the order of dispatch across all keys.
			var events = new List<object>();
			foreach (object key in keys)
			{
				// Each listener keeps its own copy of the key for the null-data case.
				object k = key;
				dispatcher.AddListener(k, evt => events.Add(evt.data ?? k));
			}
			return events;
		}

		/// <summary>
		/// Sets a prefab of the Zennolia root as the inspector does.
		/// </summary>
		static void SetRootField(string field, object value)
		{
			// Throws if Boot has not run yet, because _root is read here.
			SetField(_root.GetComponent<ZennoliaController>(), field, value);
		}

		static void UseCountdownTimerPrefab()
		{
			// The timer prefab gets a text and a clock child, so views that create countdown
			// timers from the root's prefab have parts to fill.
			SetRootField("_countdownTimerPrefab", Prefab<CountdownTimer>(t =>
			{
				t.timerText = NewText(t.transform, "time");
				t.iconAnimated = Child(t.transform, "clock");
			}));
		}

		/// <summary>
		/// Another player signs up on the server, and their profile is set there.
		/// </summary>
		static void OtherPlayer(string profile)
		{
			// Keeps this player's token so it can be put back. Setting it to null makes the login
			// below sign up a new player.
			string token = Network.Instance.clientToken;
			Network.Instance.clientToken = null;
			// Fund on the next line reads the token that this callback stores. So this needs Post
			// to run its callback before it returns; otherwise Fund would see the null token.
			Network.Instance.Post("login", new JSON(), (ok, response) => Network.Instance.clientToken = response.ToJSON("player").ToString("clientToken"));
			GameServer.Fund(Network.Instance.clientToken, profile);
			// Putting the token back makes the other player's data live only on the server, where
			// the leaderboard reads it, while the client stays signed in as itself.
			Network.Instance.clientToken = token;
		}

		static ScrollRect NewScrollRect(Transform parent, string name)
		{
			var scrollRect = Add<ScrollRect>(parent, name);
			// The viewport is 300 high and the content 1000, so the content can scroll 700 units.
			// The scroll rect wakes only after both are assigned.
			scrollRect.viewport = Place(Child(scrollRect.transform, "viewport").GetComponent<RectTransform>(), 0f, 300f);
			scrollRect.content = Place(Child(scrollRect.viewport, "content").GetComponent<RectTransform>(), 0f, 1000f);
			return Wake(scrollRect);
		}

		/// <summary>
		/// Sets a serialized field as the inspector does.
		/// </summary>
		static void SetField(object target, string field, object value)
		{
			// Instance fields are looked up whether public or not, so this also reaches private
			// serialized fields such as BuyItemButton's. A misspelled name makes GetField return
			// null, and the SetValue call then throws.
			target.GetType().GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic).SetValue(target, value);
		}

		/// <summary>
		/// Two ships with ids 7 and 9, and 7 named as the offensive ship. The ships tests expect
		/// 7's button to be selected first and the power label to follow whichever ship is active.
		/// </summary>
		const string kShips = "{\"offensiveShipId\":7,\"inventory\":["
			+ "{\"id\":7,\"type\":\"Ship\",\"gameData\":\"fighter_01\",\"level\":3,\"tier\":2,\"health\":150,\"offensiveLoadouts\":[{\"shipId\":7,\"droidIds\":[0,0,0]}]},"
			+ "{\"id\":9,\"type\":\"Ship\",\"gameData\":\"mech_01\",\"level\":2,\"tier\":1,\"health\":200,\"offensiveLoadouts\":[{\"shipId\":9,\"droidIds\":[0,0,0]}]}]}";

		static ShipsView NewShipsView()
		{
			var view = Add<ShipsView>(_root.transform);
			// Each ship button instance is cloned from this prefab, with a button, two labels and
			// a selection marker.
			view.shipButtonPrefab = Prefab<ShipButton>(b =>
			{
				b.button = NewButton(b.transform);
				b.levelText = NewText(b.transform, "level");
				b.powerText = NewText(b.transform, "power");
				b.selection = Child(b.transform, "selection");
			}).gameObject;
			view.portraitImage = NewImage(view.transform, "portrait");
			view.powerText = NewText(view.transform, "power");
			view.repairButton = NewButton(view.transform, "repair");
			view.statsButton = NewButton(view.transform, "stats");
			view.testButton = NewButton(view.transform, "test");
			view.shipLoadoutAnchor = Child(view.transform, "loadout").transform;
			view.shipScrollRect = NewScrollRect(view.transform, "ships");
			// The panel comes from Resources, so it is shared by every test that builds a ships
			// view. The null check fills its three groups only on the first build, and later
			// builds reuse them.
			var panel = Resources.Load<ShipLoadoutPanel>(ShipLoadoutPanel.kPrefabPath);
			if (panel.bodyGroup == null)
			{
				panel.bodyGroup = Child(Child(panel.transform, "body").transform, "icons").transform;
				panel.weaponGroup = Child(Child(panel.transform, "weapons").transform, "icons").transform;
				panel.droidGroup = Child(Child(panel.transform, "droids").transform, "icons").transform;
				// The Buttons go on the groups' parents, which the focus test expects to be
				// selectable; the icons child holds the group transform itself.
				panel.bodyGroup.parent.gameObject.AddComponent<Button>();
				panel.weaponGroup.parent.gameObject.AddComponent<Button>();
				panel.droidGroup.parent.gameObject.AddComponent<Button>();
			}
			// Woken last, after the prefab, anchors, scroll rect and shared panel are in place, so
			// its setup finds every field set.
			return Wake(view);
		}

		/// <summary>
		/// Stands in for the cross-device server: a player's first device is let in (code 0); the
		/// same player on another device while the first is connected is turned away (code 1000).
		/// </summary>
		class CrossDeviceServer : WebSocketSharp.Server.WebSocketBehavior
		{
			/// <summary>
			/// Maps each player's id to the first device let in. It is shared by every connection
			/// and read by the test thread, so every access goes through lock(devices).
			/// </summary>
			public static readonly Dictionary<string, string> devices = new Dictionary<string, string>();

			protected override void OnMessage(WebSocketSharp.MessageEventArgs e)
			{
				// Worked through for one player: device-1 first finds no entry, gets code 0 and is
				// stored. device-2 then finds device-1, which differs, and gets 1000 without being
				// stored. device-1 coming again still gets 0.
				var request = new JSON(e.Data);
				string player = request.ToString("playerUUID");
				string device = request.ToString("deviceId");
				int code;
				lock (devices)
				{
					string first;
					code = devices.TryGetValue(player, out first) && first != device ? 1000 : 0;
					if (code == 0)
					{
						devices[player] = device;
					}
				}
				// The reply carries the code as a string, with "ok" or "blocked" to match.
				Send(new JSON { { "code", code.ToString() }, { "message", code == 0 ? "ok" : "blocked" } }.serialized);
			}
		}

		/// <summary>
		/// Runs frames until done, waiting on the machine's clock for a reply from another thread.
		/// </summary>
		static bool RunUntilReply(Func<bool> done, int seconds = 10)
		{
			// Unlike EngineLoop.RunUntil, which counts frames, this waits on wall time. A TLS
			// reply arrives on another thread, however many frames pass.
			var clock = System.Diagnostics.Stopwatch.StartNew();
			while (!done() && clock.Elapsed < TimeSpan.FromSeconds(seconds))
			{
				EngineLoop.Step();
				// The 10 ms sleep gives the socket threads time between frames. With the default
				// 10 seconds this is at most about a thousand steps.
				System.Threading.Thread.Sleep(10);
			}
			// Checked once more after the loop, so a reply that lands during the last sleep still
			// counts.
			return done();
		}

		static DogfightRankingPopupView NewDogfightRankingView()
		{
			// The popup builds its countdown timer from the root's prefab, so that prefab has to
			// be set before the view wakes.
			UseCountdownTimerPrefab();
			var view = Add<DogfightRankingPopupView>(_root.transform);
			view.frame = Child(view.transform, "frame");
			var header = Add<RankingHeader>(view.frame.transform);
			header.nameText = NewText(header.transform, "name");
			header.offensiveRankText = NewText(header.transform, "off rank");
			header.offensiveScoreText = NewText(header.transform, "off score");
			header.defensiveRankText = NewText(header.transform, "def rank");
			header.defensiveScoreText = NewText(header.transform, "def score");
			view.userRankHeader = Wake(header);
			view.timerAnchor = Child(view.frame.transform, "timer").transform;
			view.closeBtn = NewButton(view.frame.transform, "close");
			view.positionBtn = NewButton(view.frame.transform, "position");
			view.rankBtn = NewButton(view.frame.transform, "ranks");
			view.offensiveRewardsBtn = NewButton(view.frame.transform, "offensive rewards");
			view.defensiveRewardsBtn = NewButton(view.frame.transform, "defensive rewards");
			view.buttonGroupController = Add<ButtonGroupController>(view.frame.transform);
			// Lists the three tab buttons in order. The focus test moves through this order, and
			// the leaderboard test checks pressedButton after switching tabs.
			view.buttonGroupController.buttons = new[] { view.rankBtn, view.offensiveRewardsBtn, view.defensiveRewardsBtn };
			Wake(view.buttonGroupController);
			view.loadingIndicator = Child(view.frame.transform, "loading");
			view.rankScrollRect = NewScrollRect(view.frame.transform, "ranks");
			view.offensiveRewardScrollRect = NewScrollRect(view.frame.transform, "offensive rewards");
			view.defensiveRewardScrollRect = NewScrollRect(view.frame.transform, "defensive rewards");
			// The reward lists start hidden, so the ranks tab shows first, as the leaderboard
			// test's tab switch expects.
			view.offensiveRewardScrollRect.gameObject.SetActive(false);
			view.defensiveRewardScrollRect.gameObject.SetActive(false);
			// An empty RectTransform stands in for each rank place before scrolling fills it.
			view.rankSlotPlaceholderPrefab = Prefab<RectTransform>(rt => { }).gameObject;
			view.rankSlotPrefab = Prefab<RankingEntry>(e =>
			{
				e.rankText = NewText(e.transform, "rank");
				e.offensiveNameText = NewText(e.transform, "off name");
				e.offensiveScoreText = NewText(e.transform, "off score");
				e.defensiveNameText = NewText(e.transform, "def name");
				e.defensiveScoreText = NewText(e.transform, "def score");
			}).gameObject;
			// The reward item prefab is created first, because each reward slot clones it into its
			// grid.
			var rewardItem = Prefab<RewardItem>(r =>
			{
				r.amountLabel = NewText(r.transform, "amount");
				r.icon = NewImage(r.transform);
				r.nameLabel = NewLabel(r.transform, "name");
			});
			view.rewardSlotPrefab = Prefab<RankingRewardSlot>(r =>
			{
				r.rewardItemPrefab = rewardItem.gameObject;
				r.tierText = NewText(r.transform, "tier");
				r.background = NewImage(r.transform, "background");
				r.trophyImage = NewImage(r.transform, "trophy");
				r.highlight = Child(r.transform, "highlight");
				r.grid = Child(r.transform, "grid").transform;
			}).gameObject;
			return Wake(view);
		}

		static ShopView NewShopView()
		{
			var view = Add<ShopView>(_root.transform);
			var viewport = Child(view.transform, "viewport").GetComponent<RectTransform>();
			Place(viewport, 0f, 500f);
			var content = Place(Child(viewport, "content").GetComponent<RectTransform>(), 0f, 2000f);
			// The ScrollRect goes on the view itself, with a 500-high viewport over 2000 of
			// content. That leaves 1500 to scroll, the figure behind the bookmark checks in the
			// first shop test.
			view.scrollRect = view.gameObject.AddComponent<ScrollRect>();
			view.scrollRect.viewport = viewport;
			view.scrollRect.content = content;
			// The Animation component is the only one of its kind on the view and sits in the
			// _animation field.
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
			// Boost and BoltOn panels both use this one consumable prefab, but each gets its own
			// panel and button list.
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
			// The panels are stacked in the order listed, each 400 high: CrashCoin at top 0, Droid
			// at 400, Boost at 800, BoltOn at 1200 and Salvage at 1600.
			foreach (var entry in new (ShopBundle.CategoryType, GameObject)[] {
				(ShopBundle.CategoryType.CrashCoin, iap.gameObject), (ShopBundle.CategoryType.Droid, droidPack.gameObject),
				(ShopBundle.CategoryType.Boost, consumable.gameObject), (ShopBundle.CategoryType.BoltOn, consumable.gameObject),
				(ShopBundle.CategoryType.Salvage, salvage.gameObject) })
			{
				// The panel root is named after its category and placed top units down the
				// content.
				var root = Place(Child(content, entry.Item1.ToString()).GetComponent<RectTransform>(), top, 400f);
				panels.Add(new ShopView.ShopPanel { category = entry.Item1, root = root, itemPrefab = entry.Item2 });
				top += 400f;
			}
			// The array keeps the same order, and tests find a panel by its category.
			view.panels = panels.ToArray();
			view.crashCoinText = NewText(view.transform, "crash coins");
			view.salvageText = NewText(view.transform, "salvage");
			return Wake(view);
		}

		static BuyItemButton NewBuyItemButton(Transform parent)
		{
			var button = Add<BuyItemButton>(parent, "buy");
			// These four fields are not public, so they are set by reflection.
			SetField(button, "button", NewButton(button.transform));
			SetField(button, "labelLoc", NewLabel(button.transform));
			SetField(button, "icon", NewImage(button.transform));
			SetField(button, "amountText", NewText(button.transform, "amount"));
			return Wake(button);
		}

		/// <summary>
		/// The parts of a bundle's buy popup: frame, title, name, icon, buy and close buttons.
		/// </summary>
		static (GameObject, LocalizationController, TextMeshProUGUI, Image, BuyItemButton, Button) NewBuyPopupParts(Component view)
		{
			var frame = Child(view.transform, "frame");
			// The tuple order matches the deconstruction in the two popup builders below: frame,
			// title label, name text, icon, buy button and close button.
			return (frame, NewLabel(frame.transform, "title"), NewText(frame.transform, "name"), NewImage(frame.transform), NewBuyItemButton(frame.transform), NewButton(frame.transform, "close"));
		}

		static BuyItemView NewBuyItemView()
		{
			// The buy popup and the consumable popup differ only in their component type, so both
			// take their six parts from NewBuyPopupParts.
			var view = Add<BuyItemView>(_root.transform);
			(view.frame, view.titleLabel, view.nameText, view.icon, view.buyButton, view.closeButton) = NewBuyPopupParts(view);
			return Wake(view);
		}

		static BuyConsumableView NewBuyConsumableView()
		{
			var view = Add<BuyConsumableView>(_root.transform);
			(view.frame, view.titleLabel, view.nameText, view.icon, view.buyButton, view.closeButton) = NewBuyPopupParts(view);
			return Wake(view);
		}

		static DroidPackDetailsView NewDroidPackDetailsView()
		{
			// The pack popup has no name text, so it is built by hand with a title, an icon and a
			// buy and close button.
			var view = Add<DroidPackDetailsView>(_root.transform);
			view.frame = Child(view.transform, "frame");
			view.titleLabel = NewLabel(view.frame.transform, "title");
			view.icon = NewImage(view.frame.transform);
			view.buyButton = NewBuyItemButton(view.frame.transform);
			view.closeButton = NewButton(view.frame.transform, "close");
			return Wake(view);
		}

		static ErrorMessageView NewErrorMessageView()
		{
			var view = Add<ErrorMessageView>(_root.transform);
			view.frame = Child(view.transform, "frame");
			view.titleLabel = NewLabel(view.frame.transform, "title");
			view.messageText = NewText(view.frame.transform, "message");
			view.closeButton = NewButton(view.frame.transform, "close");
			return Wake(view);
		}

		static ConfirmationView NewConfirmationView()
		{
			var view = Add<ConfirmationView>(_root.transform);
			view.frame = Child(view.transform, "frame");
			view.titleLabel = NewLabel(view.frame.transform, "title");
			view.messageLabel = NewLabel(view.frame.transform, "message");
			view.confirmButton = NewButton(view.frame.transform, "confirm");
			view.cancelButton = NewButton(view.frame.transform, "cancel");
			return Wake(view);
		}

		// Job 15
		[Fact]
		public void ShopSiteFillsItsPanelsSellsThroughItsPopupsRefusesUnpaidStorePurchasesAndScrollsToBookmarks()
		{
			// The profile gives 80 crash coins, 100 salvage and 4 droid slots. The flag set on the
			// next line keeps the Droid panel active.
			var dispatcher = Boot();
			ServerUpdate("{\"freeCrashCoin\":80,\"freeSalvage\":100,\"droidSlots\":4,\"flags\":{}}");
			ServicesManager.playerDataService.SetFlag(TutorialFlags.DroidShopUnlocked, true);
			var view = NewShopView();
			var buyView = NewBuyItemView();
			var consumableView = NewBuyConsumableView();
			var packView = NewDroidPackDetailsView();
			var errorView = NewErrorMessageView();
			var confirmationView = NewConfirmationView();
			// The unboxing view is built inline because no other test uses it.
			var unboxingView = Add<DroidUnboxingView>(_root.transform);
			unboxingView.frame = Child(unboxingView.transform, "frame");
			unboxingView.titleLabel = NewLabel(unboxingView.frame.transform, "title");
			unboxingView.nameText = NewText(unboxingView.frame.transform, "name");
			unboxingView.icon = NewImage(unboxingView.frame.transform);
			unboxingView.continueButton = NewButton(unboxingView.frame.transform, "continue");
			Wake(unboxingView);
			// Finds the buttons by category, so Boost and BoltOn, built from the same prefab, each
			// keep their own list.
			Func<ShopBundle.CategoryType, List<IShopItemButton>> buttons = category => view.panels.First(p => p.category == category).buttons;

			// The crash coin panel lists two store products, shown in this order with their
			// prices.
			Assert.Equal(new[] { "$0.99", "$4.99" }, buttons(ShopBundle.CategoryType.CrashCoin).Select(b => ((IapItemButton)b).amountText.text));
			Assert.Equal(2, buttons(ShopBundle.CategoryType.Salvage).Count);
			Assert.Single(buttons(ShopBundle.CategoryType.Boost));
			Assert.Single(buttons(ShopBundle.CategoryType.BoltOn));
			var droidPacks = buttons(ShopBundle.CategoryType.Droid).Cast<DroidPackItemButton>().ToList();
			Assert.Equal(new[] { DroidShopId.Build, DroidShopId.Premium }, droidPacks.Select(b => b.itemDroidPack.Type));
			// Only the first pack has a notification badge under its anchor. The second pack
			// carries the tutorial target.
			Assert.NotNull(droidPacks[0].badgeAnchor.GetComponentInChildren<NotificationBadge>());
			Assert.Equal(TutorialTargets.DroidPackButton, droidPacks[1].GetComponent<TutorialTarget>().target);
			Assert.True(view.GetShopPanel(ShopBundle.CategoryType.Droid).gameObject.activeSelf);

			// Buying salvage for crash coin: the popup's buy button hands the bundle back, the coins
			// are charged and the shop's labels and prices follow.
			var events = Record(dispatcher, PopupType.BuyItem, PopupType.Loading, PopupType.ErrorMessage, ShopEvent.RequestDone, ZennoliaRequest.Pocketing);
			var salvageButton = (SalvageItemButton)buttons(ShopBundle.CategoryType.Salvage)[0];
			var dearButton = (SalvageItemButton)buttons(ShopBundle.CategoryType.Salvage)[1];
			Assert.Equal("10", salvageButton.amountText.text);
			Click(salvageButton.button);
			// Single shows that the shop button sends only the BuyItem popup's content. It is kept
			// to compare against the full sequence after buying.
			var buyItem = Assert.IsType<BuyItemContent>(events.Single());
			// The popup frame shows only after a frame step.
			EngineLoop.Step();
			Assert.True(buyView.frame.activeSelf);
			Assert.Equal("Buy Salvage", buyView.titleLabel.GetComponent<TextMeshProUGUI>().text);
			Assert.Equal("Salvage Crate", buyView.nameText.text);
			Click(buyView.buyButton.GetButton());
			// The order is the popup's content, two RequestDone events, and then the pocketing
			// context taken from that same content. Nothing is recorded for Loading or
			// ErrorMessage.
			Assert.Equal(new object[] { buyItem, ShopEvent.RequestDone, ShopEvent.RequestDone, buyItem.pocketingContext }, events);
			// 80 - 70 means the crate cost 10 coins, and salvage going from 100 to 600 means it
			// added 500. The shop's labels show the same two totals.
			Assert.Equal(70, ServicesManager.playerDataService.GetTotalCrashCoin());
			Assert.Equal(600, ServicesManager.playerDataService.GetTotalSalvage());
			Assert.Equal("70", view.crashCoinText.text);
			Assert.Equal("600", view.salvageText.text);
			// The buy popup closes one frame after the buy.
			EngineLoop.Step();
			Assert.False(buyView.frame.activeSelf);

			// Boosts are paid for in salvage, and the shop shows the three now in stock.
			var boostButton = (ConsumableItemButton)buttons(ShopBundle.CategoryType.Boost).Single();
			Click(boostButton.button);
			EngineLoop.Step();
			Assert.Equal("Buy Boost", consumableView.titleLabel.GetComponent<TextMeshProUGUI>().text);
			// Salvage goes from 600 to 550, so the boost cost 50 salvage.
			Click(consumableView.buyButton.GetButton());
			Assert.Equal("550", view.salvageText.text);
			Assert.Equal("3", boostButton.inventoryText.text);
			EngineLoop.Step();
			Assert.False(consumableView.frame.activeSelf);

			// The Premium pack is bought for crash coin and its droid is unboxed.
			Click(droidPacks[1].button);
			EngineLoop.Step();
			Assert.True(packView.frame.activeSelf);
			Click(packView.buyButton.GetButton());
			// The unboxing frame opens and the pack frame closes within at most 5 frames.
			Assert.True(EngineLoop.RunUntil(() => unboxingView.frame.activeSelf && !packView.frame.activeSelf, 5));
			// The player had no droids before, so the single droid is the one from the pack.
			var droid = ServicesManager.playerDataService.GetDroids().Values.Single();
			Assert.Equal("droid_gunner_01", droid.TemplateId);
			Assert.Equal("Gunner Droid", unboxingView.nameText.text);
			// 70 - 30 means the pack cost 40 coins. The dearer salvage button's price now shows
			// red, because 30 coins no longer cover it.
			Assert.Equal("30", view.crashCoinText.text);
			Assert.Equal(Color.red, dearButton.amountText.color);
			Click(unboxingView.continueButton);
			EngineLoop.Step();
			Assert.False(unboxingView.frame.activeSelf);

			// What the player cannot pay for is not asked of the server: the shop is offered, and
			// declining closes the offer.
			events.Clear();
			// Recorded separately from events, so Single on events below counts only the BuyItem
			// popup.
			var confirmations = Record(dispatcher, PopupType.Confirmation);
			Click(dearButton.button);
			EngineLoop.Step();
			Click(buyView.buyButton.GetButton());
			// The only event is the BuyItem popup. No Loading, RequestDone or Pocketing followed
			// the buy press, so nothing went to the server.
			Assert.Single(events);
			Assert.Equal(LocalizationKey.Title_NotEnoughCrashCoins, Assert.IsType<ConfirmationContent>(confirmations.Single()).titleKey);
			Assert.True(EngineLoop.RunUntil(() => confirmationView.frame.activeSelf, 5));
			Click(confirmationView.cancelButton);
			Assert.True(EngineLoop.RunUntil(() => !confirmationView.frame.activeSelf && !buyView.frame.activeSelf, 5));
			// The cancelled offer leaves the coins at 30.
			Assert.Equal(30, ServicesManager.playerDataService.GetTotalCrashCoin());

			// Coins spent on another device: the server refuses, and the error shows until closed.
			Network.Instance.Post("update", new JSON { { "player", new JSON("{\"freeCrashCoin\":0}") } }, null);
			Click(salvageButton.button);
			EngineLoop.Step();
			Click(buyView.buyButton.GetButton());
			Assert.True(EngineLoop.RunUntil(() => errorView.frame.activeSelf, 5));
			Assert.Contains(ResponseStatus.NotEnoughResources.ToString(), errorView.messageText.text);
			Click(errorView.closeButton);
			Assert.True(EngineLoop.RunUntil(() => !errorView.frame.activeSelf && !buyView.frame.activeSelf, 5));

			// A store purchase that nobody paid for is refused, and a payment the server cannot
			// check is refused too; the coins stay as they were.
			events.Clear();
			var iapButton = (IapItemButton)buttons(ShopBundle.CategoryType.CrashCoin)[0];
			// A store product opens no buy popup. The first click is recorded as two RequestDone
			// events followed by the error content.
			Click(iapButton.button);
			Assert.Equal(ShopEvent.RequestDone, events[0]);
			Assert.Equal(ShopEvent.RequestDone, events[1]);
			Assert.Contains(PurchaseFailureReason.PaymentDeclined.ToString(), Assert.IsType<ErrorMessageContent>(events[2]).message);
			events.Clear();
			// With the product marked as paid, the same click now fails one step later, on
			// SignatureInvalid. Last is used because the exact count of events before it is not
			// checked.
			Store.Pay("crashcoins_100");
			Click(iapButton.button);
			Assert.Contains(PurchaseFailureReason.SignatureInvalid.ToString(), Assert.IsType<ErrorMessageContent>(events.Last()).message);
			Assert.Equal(30, ServicesManager.playerDataService.GetTotalCrashCoin());

			// A bookmark scrolls to its panel; the next entry keeps that place and plays the entry
			// sound once, the one after starts at the top.
			var sounds = Record(dispatcher, ShellEvent.SoundEvent);
			// The Droid panel sits 400 down, and 1500 of the content can scroll, so y = 1 -
			// 400/1500 ≈ 0.733.
			dispatcher.Dispatch(ZennoliaRequest.GoToBookmark, Bookmark.ShoppingForDroids);
			Assert.Equal(1f - 400f / 1500f, view.scrollRect.normalizedPosition.y, 3);
			dispatcher.Dispatch(ZennoliaRequest.Transition, SiteType.Shop);
			Assert.Equal(1f - 400f / 1500f, view.scrollRect.normalizedPosition.y, 3);
			// The Salvage panel sits at 1600, past the 1500 that can scroll, so the position stops
			// at the bottom, 0.
			dispatcher.Dispatch(ZennoliaRequest.GoToBookmark, Bookmark.ShoppingForSalvage);
			Assert.Equal(0f, view.scrollRect.normalizedPosition.y, 3);
			dispatcher.Dispatch(ZennoliaRequest.Transition, SiteType.Shop);
			// The first transition keeps the bookmarked place and the second starts at the top, 1.
			// Across all four moves, only one ShopEntry sound is recorded.
			dispatcher.Dispatch(ZennoliaRequest.Transition, SiteType.Shop);
			Assert.Equal(1f, view.scrollRect.normalizedPosition.y, 3);
			Assert.Equal(new object[] { SoundEvent.ShopEntry }, sounds);
			Assert.Empty(EngineLoop.exceptions);
		}

		// Job 15: the shop's popups. Closing a buy popup buys nothing.
		[Fact]
		public void ShopBuyPopupsCloseWithoutBuying()
		{
			var dispatcher = Boot();
			// The same starting wallet as the first shop test, so the totals below show that
			// nothing was charged.
			ServerUpdate("{\"freeCrashCoin\":80,\"freeSalvage\":100,\"droidSlots\":4,\"flags\":{}}");
			ServicesManager.playerDataService.SetFlag(TutorialFlags.DroidShopUnlocked, true);
			var view = NewShopView();
			var buyView = NewBuyItemView();
			var consumableView = NewBuyConsumableView();
			var packView = NewDroidPackDetailsView();
			// If any popup's close button started a purchase, it would show up here as a Loading
			// or Pocketing event.
			var requests = Record(dispatcher, PopupType.Loading, ZennoliaRequest.Pocketing);
			Func<ShopBundle.CategoryType, int, IShopItemButton> button = (category, i) => view.panels.First(p => p.category == category).buttons[i];

			// Each row pairs a shop button with the popup it opens and that popup's close button:
			// salvage, boost, and the second droid pack.
			foreach (var (item, frame, close) in new (IShopItemButton, GameObject, Button)[] {
				(button(ShopBundle.CategoryType.Salvage, 0), buyView.frame, buyView.closeButton),
				(button(ShopBundle.CategoryType.Boost, 0), consumableView.frame, consumableView.closeButton),
				(button(ShopBundle.CategoryType.Droid, 1), packView.frame, packView.closeButton) })
			{
				// uiButton is reached through the IShopItemButton interface, so one loop serves
				// all three button types.
				Click(item.uiButton);
				EngineLoop.Step();
				Assert.True(frame.activeSelf);
				Click(close);
				EngineLoop.Step();
				Assert.False(frame.activeSelf);
			}
			Assert.Empty(requests);
			Assert.Equal(80, ServicesManager.playerDataService.GetTotalCrashCoin());
			Assert.Equal(100, ServicesManager.playerDataService.GetTotalSalvage());
			Assert.Empty(EngineLoop.exceptions);
		}

		// Job 15: a droid pack with no free droid slot offers the shop; confirming goes there.
		[Fact]
		public void DroidPackWithoutAFreeSlotOffersTheShopAndConfirmingGoesThere()
		{
			var dispatcher = Boot();
			// No droidSlots field is sent, which leaves the player with no free slot for the pack.
			// That is what makes the buy offer the shop instead.
			ServerUpdate("{\"freeCrashCoin\":80,\"flags\":{}}");
			ServicesManager.playerDataService.SetFlag(TutorialFlags.DroidShopUnlocked, true);
			var view = NewShopView();
			var packView = NewDroidPackDetailsView();
			var confirmationView = NewConfirmationView();
			// Records the two requests that confirming should send, in order.
			var requests = Record(dispatcher, ZennoliaRequest.Transition, ZennoliaRequest.GoToBookmark);

			Click(view.panels.First(p => p.category == ShopBundle.CategoryType.Droid).buttons[1].uiButton);
			EngineLoop.Step();
			Click(packView.buyButton.GetButton());
			Assert.True(EngineLoop.RunUntil(() => confirmationView.frame.activeSelf, 5));
			Assert.Equal("No free droid slot", confirmationView.titleLabel.GetComponent<TextMeshProUGUI>().text);
			Assert.Equal("Go to the shop?", confirmationView.messageLabel.GetComponent<TextMeshProUGUI>().text);
			// The offer can still be declined; the cancel button stays visible.
			Assert.True(confirmationView.cancelButton.gameObject.activeSelf);
			Click(confirmationView.confirmButton);
			// Confirming sends the transition to the shop first, then the bookmark for droid
			// slots.
			Assert.Equal(new object[] { SiteType.Shop, Bookmark.ShoppingForDroidSlots }, requests);
			Assert.True(EngineLoop.RunUntil(() => !confirmationView.frame.activeSelf && !packView.frame.activeSelf, 5));
			// No droid was added and no coin spent.
			Assert.Empty(ServicesManager.playerDataService.GetDroids());
			Assert.Equal(80, ServicesManager.playerDataService.GetTotalCrashCoin());
			Assert.Empty(EngineLoop.exceptions);
		}

		// Job 15: an error popup calls its onClose when closed, and shows no close button when the
		// content allows none.
		[Fact]
		public void ErrorPopupCallsBackWhenClosedAndHidesAForbiddenCloseButton()
		{
			var dispatcher = Boot();
			var view = NewErrorMessageView();
			int closed = 0;

			// The third argument is true here and the popup shows its close button. The callback
			// counts how many times it is closed.
			dispatcher.Dispatch(PopupType.ErrorMessage, new ErrorMessageContent(LocalizationKey.Label_Error, "Lost", true, () => closed++));
			EngineLoop.Step();
			Assert.True(view.frame.activeSelf);
			Assert.Equal("Error", view.titleLabel.GetComponent<TextMeshProUGUI>().text);
			Assert.Equal("Lost", view.messageText.text);
			Click(view.closeButton);
			// The callback runs on the click, before the frame hides on the next step.
			Assert.Equal(1, closed);
			EngineLoop.Step();
			Assert.False(view.frame.activeSelf);

			// With false and no callback, the popup opens without a close button.
			dispatcher.Dispatch(PopupType.ErrorMessage, new ErrorMessageContent(LocalizationKey.Label_Error, "Wait", false, null));
			EngineLoop.Step();
			Assert.True(view.frame.activeSelf);
			Assert.False(view.closeButton.gameObject.activeSelf);
			Assert.Empty(EngineLoop.exceptions);
		}

		// Job 11
		[Fact]
		public void LeaderboardsListThePilotsByScoreAndHighlightThePlayersRewardTier()
		{
			var dispatcher = Boot();
			// Scores are Me 150/40, Ace 300/20 and Rookie 10/90. Offensive order is Ace, Me,
			// Rookie and defensive order is Rookie, Me, Ace, so the player ranks 2 on both, as the
			// header check below expects.
			ServerUpdate("{\"name\":\"Me\",\"friendCode\":7,\"offensiveScore\":150,\"defensiveScore\":40}");
			OtherPlayer("{\"name\":\"Ace\",\"friendCode\":8,\"offensiveScore\":300,\"defensiveScore\":20}");
			OtherPlayer("{\"name\":\"Rookie\",\"friendCode\":9,\"offensiveScore\":10,\"defensiveScore\":90}");
			var view = NewDogfightRankingView();
			var header = view.userRankHeader;
			// The popup starts closed, until its popup event arrives.
			Assert.False(view.frame.activeSelf);

			dispatcher.Dispatch(PopupType.DogfightRankings, new DogfightRankingContent());
			EngineLoop.Step();
			Assert.True(view.frame.activeSelf);
			// After one frame the ranks have loaded, so the loading indicator is already hidden.
			Assert.False(view.loadingIndicator.activeSelf);
			Assert.Equal(new[] { "Me", "2", "150", "2", "40" }, new[] { header.nameText, header.offensiveRankText, header.offensiveScoreText, header.defensiveRankText, header.defensiveScoreText }.Select(t => t.text));
			// One place exists for each of the three players.
			Assert.Equal(3, view.rankScrollRect.content.childCount);

			// Scrolling fills the places that the viewport shows.
			view.rankScrollRect.normalizedPosition = new Vector2(0f, 0.5f);
			var entries = view.rankScrollRect.content.GetComponentsInChildren<RankingEntry>();
			Assert.Equal(new[] { "Ace", "Me", "Rookie" }, entries.Select(e => e.offensiveNameText.text));
			Assert.Equal(new[] { "Rookie", "Me", "Ace" }, entries.Select(e => e.defensiveNameText.text));
			// The player's own row, in the middle, is shown in the friend colour.
			Assert.Equal(entries[1].friendColor, entries[1].offensiveNameText.color);

			// Tiers 0-99, 100-199 and 200+: the player's 150 points are in the second, whose two
			// salvage rewards add up.
			var tiers = view.offensiveRewardScrollRect.content.GetComponentsInChildren<RankingRewardSlot>(true);
			Assert.Equal(new[] { "0 - 99", "100 - 199", "200+" }, tiers.Select(t => t.tierText.text));
			Assert.Equal(new[] { false, true, false }, tiers.Select(t => t.highlight.activeSelf));
			var silver = tiers[1].grid.GetComponentsInChildren<RewardItem>(true);
			Assert.Equal(new[] { 15, 2 }, silver.Select(r => r.amount));
			var defensive = view.defensiveRewardScrollRect.content.GetComponentsInChildren<RankingRewardSlot>(true);
			Assert.Equal(new[] { "0 - 149", "150+" }, defensive.Select(t => t.tierText.text));
			// The player's defensive score of 40 falls in the first tier, 0 - 149.
			Assert.True(defensive[0].highlight.activeSelf);

			// The handler is called directly instead of a click. It hides the ranks list and marks
			// the offensive rewards tab as pressed in the button group.
			view.onOffensiveRewardBtnClicked();
			Assert.False(view.rankScrollRect.gameObject.activeSelf);
			Assert.Same(view.offensiveRewardsBtn.gameObject, view.buttonGroupController.pressedButton);
			Click(view.closeBtn);
			EngineLoop.Step();
			Assert.False(view.frame.activeSelf);
			Assert.Empty(EngineLoop.exceptions);
		}

		// Job 16
		[Fact]
		public void RankingSiteOpensTheLeaderboardsAndListsFriends()
		{
			var dispatcher = Boot();
			var view = Add<RankingView>(_root.transform);
			// This view uses legacy UI Text instead of TextMeshPro, so these fields are built with
			// Add and Wake, not NewText.
			view.friendsText = Wake(Add<Text>(view.transform, "friends"));
			view.tierText = Wake(Add<Text>(view.transform, "tier"));
			view.scoreText = Wake(Add<Text>(view.transform, "score"));
			view.nameText = Wake(Add<Text>(view.transform, "name"));
			view.rankText = Wake(Add<Text>(view.transform, "rank"));
			view.itemRoot = Child(view.transform, "items").transform;
			view.iconPrefab = Prefab<RankingSlot>(r =>
			{
				r.nameText = NewText(r.transform, "name");
				r.levelText = NewText(r.transform, "level");
				r.scoreText = NewText(r.transform, "score");
				r.rankText = NewText(r.transform, "rank");
			}).gameObject;
			// Recording starts before the view wakes, because it sends SiteInitialised as it
			// wakes.
			var sites = Record(dispatcher, ZennoliaEvent.SiteInitialised);
			Wake(view);
			Assert.Equal(new object[] { SiteType.Ranking }, sites);
			var events = Record(dispatcher, PopupType.DogfightRankings, PopupType.PlayerSearch);

			// Both handlers are called directly. Each sends its popup with fresh content, recorded
			// in the order called.
			view.OnRankingsButtonPressed();
			view.OnSearchButtonPressed();
			Assert.IsType<DogfightRankingContent>(events[0]);
			Assert.IsType<PlayerSearchContent>(events[1]);

			var friends = new List<RankData> { new RankData { name = "Ace", rank = 1, score = 300, level = 4 }, new RankData { name = "Rookie", rank = 3, score = 10, level = 1 } };
			// The last two arguments are the player's rank and score. Only the friend count and
			// the friends' slot names are checked here.
			view.Refresh(friends, ServicesManager.playerDataService.playerData, 2, 150);
			Assert.Equal("2 friends", view.friendsText.text);
			Assert.Equal(new[] { "Ace", "Rookie" }, view.itemRoot.GetComponentsInChildren<RankingSlot>().Select(r => r.nameText.text));
			view.Refresh(friends.GetRange(0, 1), ServicesManager.playerDataService.playerData, 2, 150);
			// The second refresh is given one friend. The slots are counted after a frame step,
			// and one remains.
			EngineLoop.Step();
			Assert.Single(view.itemRoot.GetComponentsInChildren<RankingSlot>());
			Assert.Empty(EngineLoop.exceptions);
		}

		// Job 14
		[Fact]
		public void ShipsSiteListsTheShipsAndActsOnTheActiveOne()
		{
			var dispatcher = Boot();
			var view = NewShipsView();
			// The profile is sent after the view exists, so its buttons are created from the
			// update, not at wake.
			ServerUpdate(kShips);
			var buttons = view.shipScrollRect.content.GetComponentsInChildren<ShipButton>();
			// Buttons follow the inventory order, 7 then 9. The offensive ship, 7, is the selected
			// one.
			Assert.Equal(new long[] { 7, 9 }, buttons.Select(b => b.shipData.Id));
			Assert.Equal(new[] { true, false }, buttons.Select(b => b.IsSelected()));
			Assert.Equal(TutorialTargets.FighterShipButton, buttons[0].GetComponent<TutorialTarget>().target);
			Assert.Null(buttons[1].GetComponent<TutorialTarget>());
			Assert.Equal(string.Format("POWER: {0}", buttons[0].shipData.GetPower(ServicesManager.playerDataService)), view.powerText.text);
			// The weapon group's button is active for the first ship; the focus test later moves
			// to it.
			Assert.True(view.shipLoadoutPanel.weaponGroup.parent.gameObject.activeSelf);

			Click(buttons[1].button);
			// Clicking a ship button makes it the active ship, and the selection marks and power
			// label follow.
			Assert.Equal(9, ServicesManager.playerDataService.GetActiveShip().Id);
			Assert.Equal(new[] { false, true }, buttons.Select(b => b.IsSelected()));
			Assert.Equal(string.Format("POWER: {0}", buttons[1].shipData.GetPower(ServicesManager.playerDataService)), view.powerText.text);

			var events = Record(dispatcher, PopupType.ShipRepair, PopupType.ShipStats, ShellEvent.TestLoadout);
			Click(view.repairButton);
			Click(view.statsButton);
			Click(view.testButton);
			Assert.Equal(PopupType.ShipRepair, events[0]);
			var stats = Assert.IsType<ShipStatsContent>(events[1]);
			Assert.Equal(9, stats.shipData.Id);
			// The test button starts a dogfight in the test arena and sets the director's type to
			// TestLoadout.
			Assert.Equal("test_arena_01", Assert.IsType<DogfightSettings>(events[2]).levelId);
			Assert.Equal(DogfightType.TestLoadout, DogfightDirector.Instance.dogfightType);

			// The list only grows: a ship less leaves its button in place.
			ServerUpdate("{\"deleted\":[7]}");
			// Ship 7 was deleted on the server, yet both buttons remain.
			Assert.Equal(2, view.shipScrollRect.content.GetComponentsInChildren<ShipButton>().Length);
			Assert.Empty(EngineLoop.exceptions);
		}

		// Job 17
		[Fact]
		public void ShopItemButtonsShowPriceAndStockAndCallBack()
		{
			var dispatcher = Boot();
			// 30 salvage cannot cover the bundle's cost of 50 salvage, which is why its price
			// shows red.
			ServerUpdate("{\"freeSalvage\":30,\"freeCrashCoin\":5}");
			var bundle = new ShopBundle { TemplateId = "salvage_small", Name = "Salvage Crate", Category = ShopBundle.CategoryType.Salvage, Cost = new InventoryItemTemplate("salvage", 50) };
			var salvage = Add<SalvageItemButton>(_root.transform);
			salvage.button = NewButton(salvage.transform);
			salvage.titleText = NewText(salvage.transform, "title");
			salvage.itemIcon = NewImage(salvage.transform);
			salvage.amountIcon = NewImage(salvage.transform, "cost icon");
			salvage.amountText = NewText(salvage.transform, "amount");
			Wake(salvage);
			var pressed = new List<IShopItemButton>();
			// Affordability is worked out by the player data service and passed in. The last
			// argument is the callback that gets the button when it is clicked.
			salvage.SetShopItem(bundle, 0, ServicesManager.playerDataService.IsAffordable(bundle), pressed.Add);
			Assert.Equal("50", salvage.amountText.text);
			Assert.Equal(Color.red, salvage.amountText.color);
			Assert.Equal("Salvage Crate", salvage.titleText.text);
			Click(salvage.button);
			Assert.Same(salvage, pressed.Single());

			var iap = Add<IapItemButton>(_root.transform);
			iap.button = NewButton(iap.transform);
			iap.titleText = NewText(iap.transform, "title");
			iap.itemIcon = NewImage(iap.transform);
			iap.amountText = NewText(iap.transform, "amount");
			iap.switchText = NewText(iap.transform, "switch");
			Wake(iap);
			iap.SetShopItem(new IapTemplate { TemplateId = "crashcoins_100", Cash = "$0.99", Name = "Crash Coin Pouch" }, 0, true, pressed.Add);
			// The switch variant hides the price and shows the switch text instead. The click
			// still reports the iap button.
			iap.SetSwitchShopItem(0, true, pressed.Add);
			Assert.False(iap.amountText.gameObject.activeSelf);
			Assert.True(iap.switchText.gameObject.activeSelf);
			Click(iap.button);
			Assert.Same(iap, pressed.Last());
			// The salvage click and the iap click, one each.
			Assert.Equal(2, pressed.Count);

			// A toggle selects only with stock, and shows the count less the one picked.
			var toggle = Add<ConsumableItemToggle>(_root.transform);
			toggle.button = NewButton(toggle.transform);
			toggle.itemIcon = NewImage(toggle.transform);
			toggle.inventoryText = NewText(toggle.transform, "count");
			toggle.selector = Child(toggle.transform, "selector");
			toggle.selectorBg = Child(toggle.transform, "selector bg");
			Wake(toggle);
			var sounds = Record(dispatcher, ShellEvent.SoundEvent);
			var empty = new List<ShopBundle>();
			// Three in stock. Selecting shows 2, the count left after the one picked.
			toggle.RefreshData(null, bundle, 3, (b, target) => empty.Add(b));
			Click(toggle.button);
			Assert.True(toggle.isSelected);
			Assert.Equal("2", toggle.inventoryText.text);
			// A refresh with zero stock clears the selection.
			toggle.RefreshData(null, bundle, 0, (b, target) => empty.Add(b));
			Assert.False(toggle.isSelected);
			// A click with no stock leaves the toggle off and instead hands the bundle to the
			// callback. The sounds are SelectOn for the first click and ButtonPress for this one.
			Click(toggle.button);
			Assert.False(toggle.isSelected);
			Assert.Same(bundle, empty.Single());
			Assert.Equal(new object[] { SoundEvent.SelectOn, SoundEvent.ButtonPress }, sounds);

			// The buy button takes one press per item and sounds the currency it spends.
			var buy = Add<BuyItemButton>(_root.transform);
			SetField(buy, "button", NewButton(buy.transform));
			SetField(buy, "labelLoc", NewLabel(buy.transform));
			SetField(buy, "icon", NewImage(buy.transform));
			SetField(buy, "amountText", NewText(buy.transform, "amount"));
			Wake(buy);
			var bought = new List<IPurchasable>();
			var coins = new ShopBundle { Name = "Coins", Cost = new InventoryItemTemplate("crashCoin", 5) };
			buy.RefreshData(BuyItemButton.Mode.Buy, coins, bought.Add);
			sounds.Clear();
			// Clicked twice, but only one purchase and one CrashCoinBuyButton sound are recorded.
			Click(buy.GetButton());
			Click(buy.GetButton());
			Assert.Same(coins, bought.Single());
			Assert.Equal(new object[] { SoundEvent.CrashCoinBuyButton }, sounds);
			// In Continue mode with the salvage bundle, the click plays the Error sound and still
			// calls the callback, which makes the second entry in bought.
			buy.RefreshData(BuyItemButton.Mode.Continue, bundle, bought.Add);
			Click(buy.GetButton());
			Assert.Equal(SoundEvent.Error, sounds.Last());
			Assert.Equal(2, bought.Count);
			Assert.Empty(EngineLoop.exceptions);
		}

		/// <summary>
		/// Fills the droid button prefab of Resources once.
		/// </summary>
		static void UseDroidButtonPrefab()
		{
			// Like the ship loadout panel, this prefab comes from Resources and is shared by
			// tests. The null check on button fills it once.
			var droidButton = Resources.Load<DroidButton>(DroidButton.kPrefabPath);
			if (droidButton.button == null)
			{
				droidButton.gameObject.AddComponent<RectTransform>();
				droidButton.button = NewButton(droidButton.transform);
				droidButton.icon = NewImage(droidButton.transform, "icon");
			}
		}

		static DroidLaboratoryView NewDroidLaboratoryView()
		{
			UseCountdownTimerPrefab();
			// The lab builds its crystal buttons and status panel from the root's prefabs, so both
			// are set before the view wakes.
			SetRootField("_crystalButtonPrefab", Prefab<CrystalButton>(b =>
			{
				b.icon = NewImage(b.transform, "icon");
				b.card = Child(b.transform, "card");
				b.selectionHighlight = Child(b.transform, "selection");
				b.buttonOverlay = Child(b.transform, "overlay");
				b.button = NewButton(b.transform);
				b.missionLabel = NewText(b.transform, "mission");
			}));
			SetRootField("_crystalStatusPanelPrefab", Prefab<CrystalStatusPanel>(p =>
			{
				p.timerAnchor = Child(p.transform, "timer").GetComponent<RectTransform>();
				p.actionButton = NewButton(p.transform, "action");
				p.actionButtonLabel = NewLabel(p.actionButton.transform, "action label");
				p.statusLabel = NewLabel(p.transform, "status");
				p.analysisDisabledLabel = NewLabel(p.transform, "disabled");
				p.actionAmountLabel = NewText(p.transform, "amount");
			}));
			UseDroidButtonPrefab();
			var view = Add<DroidLaboratoryView>(_root.transform);
			view.frame = Child(view.transform, "frame");
			view.closeButton = NewButton(view.frame.transform, "close");
			view.droidButtonAnchor = Child(view.frame.transform, "droid").transform;
			view.slotsRoot = Child(view.frame.transform, "slots").transform;
			// Three empty slot anchors, one for each crystal slot in the test profiles.
			for (int i = 0; i < 3; i++)
			{
				Child(view.slotsRoot, "slot " + i);
			}
			view.analysisAnchor = Child(view.frame.transform, "analysis").transform;
			// The drop buttons go into a grid. The focus test's moves in steps of four assume its
			// rows.
			view.crystalDropContainer = Wake(Add<GridLayoutGroup>(view.frame.transform, "drops"));
			view.crystalDropButtonPrefab = Prefab<CrystalDropButton>(d =>
			{
				d.upgradeIcon = NewImage(d.transform, "icon");
				d.upgradeOverlay = NewImage(d.transform, "overlay");
				d.button = NewButton(d.transform);
				d.progressBarAnchor = Child(d.transform, "progress").GetComponent<RectTransform>();
				d.iconGlow = Child(d.transform, "glow");
			});
			return Wake(view);
		}

		// Job 5
		[Fact]
		public void DroidLaboratoryClaimsAnalysesAndExpeditesCrystals()
		{
			var dispatcher = Boot();
			// There is one droid in the lab and three crystals: slot 0 waits, slot 1 has finished
			// appraising, and slot 2 is empty. There are 20 crash coins to pay for expediting.
			ServerUpdate("{\"freeCrashCoin\":20,\"labDroidId\":5,\"inventory\":[{\"id\":5,\"type\":\"Droid\",\"gameData\":\"droid_gunner_01\",\"level\":1},"
				+ "{\"id\":101,\"type\":\"BlueCrystal\",\"gameData\":\"crystal_sector_001\",\"slot\":0,\"mission\":\"E1M2\",\"appraisalSeconds\":600,\"remainingSeconds\":600},"
				+ "{\"id\":102,\"type\":\"BlueCrystal\",\"gameData\":\"crystal_sector_002\",\"slot\":1,\"mission\":\"E1M2\",\"appraisalSeconds\":600,\"appraising\":true,\"appraisalEnd\":0},"
				+ "{\"id\":103,\"type\":\"BlueCrystal\",\"gameData\":\"\",\"slot\":2}]}");
			var view = NewDroidLaboratoryView();
			var label = view.statusPanel.actionButtonLabel;
			dispatcher.Dispatch(PopupType.DroidLaboratory);
			EngineLoop.Step();
			Assert.True(view.frame.activeSelf);
			Assert.Equal(new[] { CrystalData.State.Pending, CrystalData.State.Completed, CrystalData.State.Empty }, view.slotButtons.Select(b => b.dataState));
			// The finished crystal in slot 1 starts selected, so the action button offers Claim.
			Assert.Equal(new[] { false, true, false }, view.slotButtons.Select(b => b.isSelected));
			Assert.Equal(LocalizationKey.Label_Claim, label.keyCache);
			Assert.Equal("Sector\n1", view.slotButtons[1].missionLabel.text);
			// The crystal of E1M2 drops its armor blueprint (glowing); E1M3's cannon is still locked.
			var drops = view.crystalDropContainer.GetComponentsInChildren<CrystalDropButton>(true);
			Assert.Equal(new[] { true, true, false }, drops.Take(3).Select(d => d.upgradeOverlay.gameObject.activeSelf));
			Assert.Equal(new[] { true, false }, drops.Take(2).Select(d => d.iconGlow.activeSelf));

			// Claiming empties slot 1 and moves the selection to the waiting crystal in slot 0,
			// whose action is Analyze.
			Click(view.statusPanel.actionButton);
			Assert.Equal(CrystalData.State.Empty, view.slotButtons[1].dataState);
			Assert.True(view.slotButtons[0].isSelected);
			Assert.Equal(LocalizationKey.Label_Analyze, label.keyCache);

			Click(view.statusPanel.actionButton);
			Assert.Equal(CrystalData.State.InProgress, view.slotButtons[0].dataState);
			Assert.Equal(LocalizationKey.Label_Expedite, label.keyCache);
			// The cost of 10 appears after a frame step. It shows in white because 20 coins cover
			// it.
			EngineLoop.Step();
			Assert.Equal("10", view.statusPanel.actionAmountLabel.text);
			Assert.Equal(Color.white, view.statusPanel.actionAmountLabel.color);

			// Expediting spends 10 of the 20 coins and leaves every slot empty.
			Click(view.statusPanel.actionButton);
			Assert.Equal(10, ServicesManager.playerDataService.GetTotalCrashCoin());
			Assert.All(view.slotButtons, b => Assert.Equal(CrystalData.State.Empty, b.dataState));

			var events = Record(dispatcher, PopupType.DroidDetails);
			// The lab's droid button opens the details of droid 5, the one named by labDroidId.
			Click(view.droidButton.button);
			Assert.Equal(5, Assert.IsType<DroidDetailsContent>(events.Single()).droidData.Id);
			Click(view.closeButton);
			EngineLoop.Step();
			Assert.False(view.frame.activeSelf);
			Assert.Empty(EngineLoop.exceptions);
		}

		static LoadoutItemsComparePanel NewComparePanel(Transform anchor)
		{
			// A compare panel is built but not woken: the test wakes the left one itself, and the
			// view wakes any panel it creates.
			var panel = Add<LoadoutItemsComparePanel>(anchor, "panel");
			var t = panel.transform;
			panel.closeButton = NewButton(t, "close");
			panel.button1Root = Child(t, "button 1");
			panel.button1 = NewButton(panel.button1Root.transform);
			panel.button1LabelLoc = NewLabel(panel.button1Root.transform);
			panel.button2Root = Child(t, "button 2");
			panel.button2 = NewButton(panel.button2Root.transform);
			panel.button2LabelLoc = NewLabel(panel.button2Root.transform);
			panel.button3Root = Child(t, "button 3");
			panel.button3 = NewButton(panel.button3Root.transform);
			panel.button3LabelLoc = NewLabel(panel.button3Root.transform);
			panel.button3CostRoot = Child(panel.button3Root.transform, "cost");
			panel.button3CostLabel = NewText(panel.button3CostRoot.transform, "cost");
			panel.button3CostImage = NewImage(panel.button3CostRoot.transform, "cost icon");
			panel.buyButtonAnchor = Child(t, "buy").GetComponent<RectTransform>();
			panel.titleDetailLoc = NewLabel(t, "detail");
			panel.titleLabelLoc = NewLabel(t, "label");
			panel.titleTextLoc = NewLabel(t, "title");
			panel.itemButtonAnchor = Child(t, "item").GetComponent<RectTransform>();
			var droidPanel = Add<DroidStatusPanel>(t);
			droidPanel.xpBarAnchor = Child(droidPanel.transform, "xp").GetComponent<RectTransform>();
			droidPanel.enemyButtonAnchor = Child(droidPanel.transform, "ship").GetComponent<RectTransform>();
			droidPanel.upgradeButtonAnchor = Child(droidPanel.transform, "upgrade").GetComponent<RectTransform>();
			droidPanel.levelSubText = NewText(droidPanel.transform, "level");
			droidPanel.classImage = NewImage(droidPanel.transform, "class");
			droidPanel.classText = NewLabel(droidPanel.transform, "class name");
			droidPanel.statusText = NewLabel(droidPanel.transform, "status");
			droidPanel.statusImage = NewImage(droidPanel.transform, "status icon");
			droidPanel.hasNoShipImage = NewImage(droidPanel.transform, "no ship");
			droidPanel.timerAnchor = Child(droidPanel.transform, "timer").GetComponent<RectTransform>();
			panel.droidPanel = Wake(droidPanel);
			var upgradePanel = Add<UpgradeStatusPanel>(t);
			upgradePanel.progressRoot = Child(upgradePanel.transform, "progress").GetComponent<RectTransform>();
			upgradePanel.progressBarAnchor = Child(upgradePanel.transform, "bar").GetComponent<RectTransform>();
			upgradePanel.progressText = NewText(upgradePanel.transform, "progress");
			upgradePanel.categoryText = NewText(upgradePanel.transform, "category");
			upgradePanel.typeText = NewText(upgradePanel.transform, "type");
			upgradePanel.statusTextLoc = NewLabel(upgradePanel.transform, "status");
			upgradePanel.statusImage = NewImage(upgradePanel.transform, "status icon");
			panel.upgradePanel = Wake(upgradePanel);
			panel.msgRoot = Child(t, "message");
			panel.msgText = NewText(panel.msgRoot.transform);
			panel.abilitiesScrollRect = NewScrollRect(t, "abilities");
			panel.abilitiesGroup = Wake(Add<VerticalLayoutGroup>(panel.abilitiesScrollRect.content, "group"));
			// The abilities list starts empty and is filled from the ShipStatEntry prefab when
			// content arrives.
			panel.abilities = new List<ShipStatEntry>();
			panel.abiltiesHeader = NewText(t, "abilities header");
			return panel;
		}

		// Job 6
		[Fact]
		public void ComparingTwoDroidsShowsBothAndRunsTheirButtons()
		{
			var dispatcher = Boot();
			UseCountdownTimerPrefab();
			UseDroidButtonPrefab();
			// A shared Resources prefab, so its labels are added only the first time.
			var entry = Resources.Load<ShipStatEntry>(ShipStatEntry.kPrefabPath);
			if (entry.valueText == null)
			{
				entry.valueText = NewText(entry.transform, "value");
				entry.nameLabel = NewLabel(entry.transform, "name");
			}
			// The compare panels create their buy button from this root prefab. Its private fields
			// are set by reflection, as in NewBuyItemButton.
			SetRootField("_buyItemButtonPrefab", Prefab<BuyItemButton>(b =>
			{
				SetField(b, "button", NewButton(b.transform));
				SetField(b, "labelLoc", NewLabel(b.transform));
				SetField(b, "icon", NewImage(b.transform));
				SetField(b, "amountText", NewText(b.transform, "amount"));
			}));
			ServerUpdate("{\"inventory\":[{\"id\":5,\"type\":\"Droid\",\"gameData\":\"droid_gunner_01\",\"level\":2,\"exp\":700},"
				+ "{\"id\":6,\"type\":\"Droid\",\"gameData\":\"droid_medic_01\",\"level\":1,\"exp\":100}]}");
			// A popup of its own scene: it joins the first context when it starts.
			var view = Add<LoadoutItemsCompareView>(null);
			view.frame = Child(view.transform, "frame");
			var anchorLeft = Child(view.frame.transform, "left").transform;
			view.anchorRight = Child(view.frame.transform, "right").transform;
			view.panelLeft = NewComparePanel(anchorLeft);
			Wake(view.panelLeft);
			Wake(view);
			EngineLoop.Step();
			var left = view.panelLeft;
			var right = view.panelRight;
			// The right panel is not built here. After Wake and one step the view has one,
			// parented to anchorRight.
			Assert.Same(view.anchorRight, right.transform.parent);

			var player = ServicesManager.playerDataService;
			int pressed = 0;
			var content = new DroidsCompareContent { droidDataLeft = player.GetDroid(5) };
			// cbOnButton1 returns ++pressed > 1, so the first click gets 1 > 1, false, and the
			// popup stays open. A second click would return true.
			content.panelContentLeft = new LoadoutItemsCompareContent.PanelContent { button1LabelKey = LocalizationKey.Label_Equipped, button3LabelKey = LocalizationKey.Label_Buy, costAmount = 12345, costType = PlayerDataConstants.ResourceTemplateId.FreeSalvage, droidStatus = DroidStatus.Ready, cbOnButton1 = () => ++pressed > 1 };
			content.panelContentRight = new LoadoutItemsCompareContent.PanelContent();
			dispatcher.Dispatch(PopupType.LoadoutItemsCompare, content);
			EngineLoop.Step();
			Assert.True(view.frame.activeSelf);
			Assert.True(left.closeButton.gameObject.activeSelf);
			// The empty right-hand content leaves the right panel hidden.
			Assert.False(right.gameObject.activeSelf);
			Assert.True(left.button1Root.activeSelf);
			Assert.False(left.button2Root.activeSelf);
			// 12345 is shown with digit grouping as "12,345".
			Assert.Equal("12,345", left.button3CostLabel.text);
			Assert.Equal("100 / 600", left.droidPanel.levelSubText.text);
			Assert.Equal(LocalizationKey.Label_Ready, left.droidPanel.statusText.keyCache);
			Assert.Equal(new[] { "+3", "+1.5" }, left.abilities.Where(a => a.gameObject.activeSelf).Select(a => a.valueText.text));

			// A button whose callback answers false keeps the popup open.
			Click(left.button1);
			EngineLoop.Step();
			Assert.True(view.frame.activeSelf);

			// Now both, the first droid moving to the right: that panel slides over.
			var both = new DroidsCompareContent { droidDataLeft = player.GetDroid(6), droidDataRight = player.GetDroid(5) };
			// The timer ends one second before server time, so it completes on the first check.
			// The assertion after the swap expects exactly one call.
			both.panelContentLeft = new LoadoutItemsCompareContent.PanelContent { useTimer = true, endTime = Network.serverDateTime.AddSeconds(-1) };
			int timerDone = 0;
			both.panelContentLeft.cbOnTimerCompleted = controller => timerDone++;
			both.panelContentRight = new LoadoutItemsCompareContent.PanelContent { button1LabelKey = LocalizationKey.Label_Equipped, cbOnButton1 = () => true };
			// Sent as a Refresh request, not a new popup. The close button moves to the right
			// panel while the swap runs.
			dispatcher.Dispatch(LoadoutItemsCompareController.Request.Refresh, both);
			Assert.True(view.isSwapping);
			Assert.True(right.gameObject.activeSelf);
			Assert.False(left.closeButton.gameObject.activeSelf);
			Assert.True(right.closeButton.gameObject.activeSelf);
			// The swap is given up to 20 frames to finish.
			Assert.True(EngineLoop.RunUntil(() => !view.isSwapping, 20));
			Assert.Equal(1, timerDone);

			var details = Record(dispatcher, PopupType.DroidDetails);
			Click(right.GetDroidButton().button);
			Assert.Equal(5, Assert.IsType<DroidDetailsContent>(details.Single()).droidData.Id);
			// This callback returns true, so the popup closes.
			Click(right.button1);
			EngineLoop.Step();
			Assert.False(view.frame.activeSelf);
			Assert.Empty(EngineLoop.exceptions);
		}

		// Job 12
		[Fact]
		public void DefenceLoadoutPopupBorrowsTheUpgradesPanels()
		{
			var dispatcher = Boot();
			var view = Add<DogfightDefenseLoadoutPopupView>(_root.transform);
			view.frame = Child(view.transform, "frame");
			view.windowTitle = Wake(Add<Text>(view.frame.transform, "title"));
			view.closeBtn = NewButton(view.frame.transform, "close");
			view.collectionAnchor = Child(view.frame.transform, "collection").transform;
			view.loadoutAnchor = Child(view.frame.transform, "loadout").transform;
			Wake(view);
			Assert.False(view.frame.activeSelf);
			// Opening the popup sends one Reparent event that carries both of its anchors.
			var events = Record(dispatcher, UpgradesSiteEvent.Reparent);

			dispatcher.Dispatch(PopupType.ChangeDogfightDefenseLoadout);
			EngineLoop.Step();
			Assert.True(view.frame.activeSelf);
			var reparent = Assert.IsType<UpgradesSiteReparentContext>(events.Single());
			Assert.Same(view.collectionAnchor, reparent.collectionAnchor);
			Assert.Same(view.loadoutAnchor, reparent.loadoutAnchor);
			Click(view.closeBtn);
			EngineLoop.Step();
			Assert.False(view.frame.activeSelf);
			Assert.Empty(EngineLoop.exceptions);
		}

		static CrossDevicePlayerInfoDisplay NewPlayerInfo(Transform parent, string name)
		{
			var info = Add<CrossDevicePlayerInfoDisplay>(parent, name);
			info.nameText = NewText(info.transform, "name");
			info.levelText = NewText(info.transform, "level");
			info.expText = NewText(info.transform, "exp");
			return Wake(info);
		}

		static CrossDeviceSelectionView NewCrossDeviceSelectionView()
		{
			var view = Add<CrossDeviceSelectionView>(_root.transform);
			view.frame = Child(view.transform, "frame");
			view.closeButton = NewButton(view.frame.transform, "close");
			view.helpButton = NewButton(view.frame.transform, "help");
			view.devicePlayerInfo = NewPlayerInfo(view.frame.transform, "device");
			view.chooseDeviceButton = NewButton(view.frame.transform, "device");
			view.cloudPlayerInfo = NewPlayerInfo(view.frame.transform, "cloud");
			view.playDurationLabel = NewText(view.frame.transform, "last played");
			view.chooseCloudButton = NewButton(view.frame.transform, "cloud");
			return Wake(view);
		}

		// Job 3
		[Fact]
		public void CrossDeviceChoiceShowsBothAccountsAndKeepsTheOneChosen()
		{
			var dispatcher = Boot();
			ServerUpdate("{\"name\":\"Me\",\"level\":1,\"exp\":0,\"friendCode\":7}");
			var view = NewCrossDeviceSelectionView();
			// The cloud profile was last on two hours ago, and the last-played label holds that
			// span as FormatDuration writes it.
			var other = new PublicProfile { Name = "Old Me", Level = 1, Xp = 50, FriendCode = 99, LastLoginTime = Network.serverDateTime.AddHours(-2) };
			int called = 0;
			// The dismiss events carry the popup type as data, so a dismiss is recorded as
			// PopupType.CrossDeviceSelection, not as the request key.
			var events = Record(dispatcher, PopupRequest.Dismiss, PopupRequest.DismissCanceled, PopupType.CrossDeviceConfirmation);

			dispatcher.Dispatch(PopupType.CrossDeviceSelection, new SocialSelectContent(other, () => called++));
			EngineLoop.Step();
			Assert.True(view.frame.activeSelf);
			Assert.Equal("Me", view.devicePlayerInfo.nameText.text);
			Assert.Equal("Old Me", view.cloudPlayerInfo.nameText.text);
			Assert.StartsWith("Last Played:\n", view.playDurationLabel.text);
			Assert.Contains(ZennoliaSettings.FormatDuration(TimeSpan.FromHours(2)), view.playDurationLabel.text);

			Click(view.chooseDeviceButton);
			Assert.Equal(1, called);
			// Choosing the device runs the callback and dismisses the popup, with no confirmation
			// asked.
			Assert.Equal(new object[] { PopupType.CrossDeviceSelection }, events);
			EngineLoop.Step();
			Assert.False(view.frame.activeSelf);

			// The cloud account is asked about first; the popup goes at once.
			events.Clear();
			dispatcher.Dispatch(PopupType.CrossDeviceSelection, new SocialSelectContent(other, () => called++));
			EngineLoop.Step();
			Click(view.chooseCloudButton);
			// Choosing the cloud sends the confirmation content first and then dismisses. The
			// callback count reaches 2.
			var confirmation = Assert.IsType<ConfirmationContent>(events[0]);
			Assert.Equal("Title_CrossDeviceConfirm", confirmation.titleKey);
			Assert.Equal(PopupType.CrossDeviceSelection, events[1]);
			Assert.Equal(2, called);
			Assert.Empty(EngineLoop.exceptions);
		}

		// Job 3: the single-login guard
		[Fact]
		public void CrossDeviceServerTurnsAwayASecondDeviceOfTheSamePlayer()
		{
			Boot();
			// Binding to port 0 lets the system pick a free port. The listener is stopped so the
			// WebSocket server can take that port.
			var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
			listener.Start();
			var settings = Network.Instance.Settings();
			settings.crossDevicePort = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			// The server speaks TLS with a certificate for its address, which the machine trusts
			// only once the untrusted case below is done.
			var address = System.Net.IPAddress.Parse(settings.crossDeviceHost);
			var names = new SubjectAlternativeNameBuilder();
			names.AddIpAddress(address);
			// The certificate names the host's IP address in its subject alternative names, so the
			// client's check for that address can match. It is valid from a day before to a day
			// after now.
			var request = new CertificateRequest("CN=" + address, RSA.Create(2048), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
			request.CertificateExtensions.Add(names.Build());
			var certificate = X509CertificateLoader.LoadPkcs12(request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddDays(1)).Export(X509ContentType.Pfx), null);
			var server = new WebSocketSharp.Server.WebSocketServer(address, settings.crossDevicePort, true);
			server.SslConfiguration.ServerCertificate = certificate;
			// The server accepts TLS 1.2 only.
			server.SslConfiguration.EnabledSslProtocols = System.Security.Authentication.SslProtocols.Tls12;
			server.AddWebSocketService<CrossDeviceServer>("/cross-device");
			server.Start();
			// The current user's root store is opened for writing so the test can add and later
			// remove the certificate.
			var roots = new X509Store(StoreName.Root, StoreLocation.CurrentUser);
			roots.Open(OpenFlags.ReadWrite);
			// Only the public certificate, made from RawData, goes into the root store.
			var trusted = X509CertificateLoader.LoadCertificate(certificate.RawData);
			try
			{
				var first = CrossDeviceManager.Instance;
				// A second manager on its own GameObject acts as another device of the same
				// player, with the same token.
				var second = new GameObject("other device").AddComponent<CrossDeviceManager>();
				int ok = 0, blocked = 0, secondOk = 0, secondBlocked = 0;
				first.OnOk += () => ok++;
				first.OnBlocked += () => blocked++;
				second.OnOk += () => secondOk++;
				second.OnBlocked += () => secondBlocked++;
				first.Init();
				first.Open(settings.crossDeviceHost, settings.crossDevicePort, Network.Instance.clientToken, "device-1");
				// Not trusted yet: the token never reaches the server.
				Assert.False(RunUntilReply(() => ok == 1, 1));
				lock (CrossDeviceServer.devices)
				{
					Assert.Empty(CrossDeviceServer.devices);
				}
				roots.Add(trusted);
				Assert.True(RunUntilReply(() => ok == 1));
				// Same token, different device id, so the server answers 1000 and only the second
				// manager's OnBlocked fires.
				second.Open(settings.crossDeviceHost, settings.crossDevicePort, Network.Instance.clientToken, "device-2");
				Assert.True(RunUntilReply(() => secondBlocked == 1));
				Assert.Equal(0, blocked);
				Assert.Equal(0, secondOk);
				first.Close();
				second.Close();
				// Closed on purpose, neither device connects again.
				for (int i = 0; i < 50; i++)
				{
					EngineLoop.Step();
					System.Threading.Thread.Sleep(10);
				}
				Assert.Equal(1, ok);
				Assert.Equal(1, secondBlocked);
			}
			finally
			{
				// Runs even when an assertion fails, so the server stops and the certificate
				// leaves the root store.
				server.Stop();
				roots.Remove(trusted);
				roots.Close();
			}
		}

		// Job 13
		[Fact]
		public void InboxWindowListsUnclaimedRewardsAndClearsThemOneByOne()
		{
			Boot();
			UseCountdownTimerPrefab();
			var view = Add<MessageRewardView>(_root.transform);
			view.frame = Child(view.transform, "frame");
			view.closeButton = NewButton(view.frame.transform, "close");
			view.titleText = NewLabel(view.frame.transform, "title");
			view.statusText = NewText(view.frame.transform, "status");
			view.timerAnchor = Child(view.frame.transform, "timer").GetComponent<RectTransform>();
			view.textPrefab = Prefab<TextMeshProUGUI>(t => { }).gameObject;
			view.itemPrefab = Prefab<MessageRewardItem>(i =>
			{
				i.icon = NewImage(i.transform);
				i.amountText = NewText(i.transform, "amount");
				i.claimButton = NewButton(i.transform, "claim");
			}).gameObject;
			view.itemRoot = Child(view.frame.transform, "items").transform;
			view.rewardsFrame = Child(view.frame.transform, "rewards");
			view.friendsInviteFrame = Child(view.frame.transform, "invite");
			view.friendText = NewText(view.friendsInviteFrame.transform, "friend");
			view.denyButton = NewButton(view.friendsInviteFrame.transform, "deny");
			view.acceptButton = NewButton(view.friendsInviteFrame.transform, "accept");
			view.backButton = NewButton(view.friendsInviteFrame.transform, "back");
			view.announcementFrame = Child(view.frame.transform, "announcement");
			view.announcementSubject = NewText(view.announcementFrame.transform, "subject");
			view.announcementText = NewText(view.announcementFrame.transform, "text");
			view.deleteButton = NewButton(view.announcementFrame.transform, "delete");
			view.okButton = NewButton(view.announcementFrame.transform, "ok");
			view.websiteButton = NewButton(view.announcementFrame.transform, "website");
			Wake(view);
			EngineLoop.Step();
			var claimed = new List<InboxMessage>();
			// Claims are reported through this event, and each claimed message is added to the
			// list.
			view.OnClaimButtonClicked += claimed.Add;

			// An explicit cast turns each JSON into an InboxMessage. The third message is already
			// claimed.
			var sorry = (InboxMessage)new JSON("{\"id\":\"m1\",\"type\":\"Compensation\",\"message\":\"Sorry for the outage\",\"item\":{\"item\":\"crashCoin\",\"amount\":1500}}");
			var daily = (InboxMessage)new JSON("{\"id\":\"m2\",\"type\":\"DailyLogin\",\"item\":{\"item\":\"salvage\",\"amount\":50}}");
			var old = (InboxMessage)new JSON("{\"id\":\"m3\",\"type\":\"DailyLogin\",\"claimed\":true,\"item\":{\"item\":\"salvage\",\"amount\":50}}");
			var group = new InboxMessageGroup { Subject = "_TITLE_REWARDS_", ExpiresAt = Network.serverDateTime.AddDays(1), InboxMessages = new[] { sorry, daily, old } };
			view.Set(group);
			Assert.True(view.rewardsFrame.activeSelf);
			Assert.False(view.announcementFrame.activeSelf);
			// Three children: the compensation's message text and one item for each unclaimed
			// reward. The claimed message gets no item, so GetItems lists only two amounts.
			Assert.Equal(3, view.itemRoot.childCount);
			Assert.Equal("Sorry for the outage", view.itemRoot.GetChild(0).GetComponent<TextMeshProUGUI>().text);
			Assert.Equal(new[] { "1,500", "50" }, view.GetItems().Select(i => i.GetComponent<MessageRewardItem>().amountText.text));

			Click(view.GetItems()[1].GetComponent<MessageRewardItem>().claimButton);
			Assert.Same(daily, claimed.Single());
			// Here ClearItem returns false while the compensation is still unclaimed. It returns
			// true once the compensation, the last active item, is cleared.
			Assert.False(view.ClearItem(daily));
			Assert.True(daily.isClaimed);
			Assert.Single(view.GetActiveItems());
			Assert.True(view.ClearItem(sorry));

			// An announcement alone gets its own layout; OK closes it and hands back the group.
			view.Clear();
			EngineLoop.Step();
			Assert.Equal(0, view.itemRoot.childCount);
			var news = (InboxMessage)new JSON("{\"id\":\"m4\",\"type\":\"MessageOfTheDay\",\"subject\":\"News\",\"message\":\"New sector open\"}");
			var announcement = new InboxMessageGroup { Subject = "News", ExpiresAt = Network.serverDateTime.AddDays(1), InboxMessages = new[] { news } };
			InboxMessageGroup closed = null;
			view.Announce_OnOKButtonClicked += g => closed = g;
			view.Set(announcement);
			Assert.True(view.announcementFrame.activeSelf);
			Assert.False(view.rewardsFrame.activeSelf);
			Assert.Equal("New sector open", view.announcementText.text);
			Click(view.okButton);
			Assert.Same(announcement, closed);
			Assert.False(view.announcementFrame.activeSelf);
			Assert.Empty(EngineLoop.exceptions);
		}

		static void Send(MoveDirection move, bool cancel = false)
		{
			// Each call sends one focus event to FocusManager, a move direction and optionally a
			// cancel press.
			FocusManager.Send(new FocusManagerEvent { moveDirection = move, cancelPressed = cancel });
		}

		// Job 20
		[Fact]
		public void FocusMovesAlongEachScreensButtons()
		{
			var dispatcher = Boot();
			// Only slot 0 holds a crystal, and it is waiting, not finished.
			ServerUpdate("{\"labDroidId\":5,\"inventory\":[{\"id\":5,\"type\":\"Droid\",\"gameData\":\"droid_gunner_01\",\"level\":1},"
				+ "{\"id\":101,\"type\":\"BlueCrystal\",\"gameData\":\"crystal_sector_001\",\"slot\":0,\"mission\":\"E1M2\",\"appraisalSeconds\":600},"
				+ "{\"id\":102,\"type\":\"BlueCrystal\",\"gameData\":\"\",\"slot\":1},{\"id\":103,\"type\":\"BlueCrystal\",\"gameData\":\"\",\"slot\":2}]}");

			// Leaderboards: down the tabs, left to the position button, cancel to close.
			var ranking = NewDogfightRankingView();
			// Each focus manager is added to a frame and given its view. Focus starts when the
			// popup opens.
			var rankingFocus = ranking.frame.AddComponent<DogfightRankingFocusManager>();
			rankingFocus.view = ranking;
			dispatcher.Dispatch(PopupType.DogfightRankings, new DogfightRankingContent());
			EngineLoop.Step();
			Assert.Same(ranking.rankBtn.gameObject, FocusManager.selectedGameObject);
			Send(MoveDirection.Down);
			Assert.Same(ranking.offensiveRewardsBtn.gameObject, FocusManager.selectedGameObject);
			Send(MoveDirection.Left);
			Assert.Same(ranking.positionBtn.gameObject, FocusManager.selectedGameObject);
			Send(MoveDirection.Right);
			Assert.Same(ranking.rankBtn.gameObject, FocusManager.selectedGameObject);
			// Cancel moves the focus to the close button instead of closing the popup.
			Send(MoveDirection.None, cancel: true);
			Assert.Same(ranking.closeBtn.gameObject, FocusManager.selectedGameObject);
			Click(ranking.closeBtn);
			EngineLoop.Step();

			// Droid lab: from the action button into the drop grid, four to a row.
			var lab = NewDroidLaboratoryView();
			var labFocus = lab.frame.AddComponent<DroidLaboratoryFocusManager>();
			labFocus.view = lab;
			dispatcher.Dispatch(PopupType.DroidLaboratory);
			EngineLoop.Step();
			// The frame shows before the panel is filled, so focus starts on the droid button.
			Assert.Same(lab.droidButton.button.gameObject, FocusManager.selectedGameObject);
			Send(MoveDirection.Down);
			Assert.Same(lab.statusPanel.actionButton.gameObject, FocusManager.selectedGameObject);
			var drops = lab.crystalDropContainer.GetComponentsInChildren<CrystalDropButton>(true);
			// Right from the action button goes to drops[0]. Two more moves right reach drops[2],
			// and with four to a row, down lands on drops[2 + 4] = drops[6].
			Send(MoveDirection.Right);
			Assert.Same(drops[0].button.gameObject, FocusManager.selectedGameObject);
			Send(MoveDirection.Right);
			Send(MoveDirection.Right);
			Send(MoveDirection.Down);
			Assert.Same(drops[6].button.gameObject, FocusManager.selectedGameObject);
			Send(MoveDirection.Up);
			Assert.Same(drops[2].button.gameObject, FocusManager.selectedGameObject);
			// Up from drops[2], in the grid's top row, leaves the grid for the first crystal slot.
			Send(MoveDirection.Up);
			Assert.Same(lab.slotButtons[0].button.gameObject, FocusManager.selectedGameObject);
			Send(MoveDirection.Left);
			Assert.Same(lab.droidButton.button.gameObject, FocusManager.selectedGameObject);
			Click(lab.closeButton);
			EngineLoop.Step();

			// Cross-device: help, down to the cloud account, left to the device one.
			var crossDevice = NewCrossDeviceSelectionView();
			var crossFocus = crossDevice.frame.AddComponent<CrossDeviceSelectionFocusManager>();
			crossFocus.crossDeviceView = crossDevice;
			// The callback is null here; only focus moves are checked.
			dispatcher.Dispatch(PopupType.CrossDeviceSelection, new SocialSelectContent(new PublicProfile { Name = "Old Me" }, null));
			EngineLoop.Step();
			Assert.Same(crossDevice.helpButton.gameObject, FocusManager.selectedGameObject);
			Send(MoveDirection.Down);
			Send(MoveDirection.Left);
			Assert.Same(crossDevice.chooseDeviceButton.gameObject, FocusManager.selectedGameObject);
			Send(MoveDirection.None, cancel: true);
			Assert.Same(crossDevice.closeButton.gameObject, FocusManager.selectedGameObject);

			// Ships: the buttons, up the loadout groups, left to the active ship; nothing moves
			// while the site is locked.
			var ships = NewShipsView();
			ServerUpdate(kShips);
			// The ships focus manager is set up before it wakes and picks the repair button when
			// it does, with no popup event needed.
			var shipsFocus = Add<ShipsFocusManager>(ships.transform);
			shipsFocus.shipsView = ships;
			shipsFocus.siteType = SiteType.Ships;
			Wake(shipsFocus);
			Assert.Same(ships.repairButton.gameObject, FocusManager.selectedGameObject);
			Send(MoveDirection.Right);
			Assert.Same(ships.statsButton.gameObject, FocusManager.selectedGameObject);
			// Two moves up go from the stats button to the weapon group's parent, the object that
			// NewShipsView gave a Button.
			Send(MoveDirection.Up);
			Send(MoveDirection.Up);
			Assert.Same(ships.shipLoadoutPanel.weaponGroup.parent.gameObject, FocusManager.selectedGameObject);
			Send(MoveDirection.Left);
			var shipButtons = ships.shipScrollRect.content.GetComponentsInChildren<ShipButton>();
			Assert.Same(shipButtons[0].button.gameObject, FocusManager.selectedGameObject);
			Send(MoveDirection.Down);
			Assert.Same(shipButtons[1].button.gameObject, FocusManager.selectedGameObject);
			// Listing Ships in the root's locked sites blocks the move right, so the focus stays
			// on the second ship button.
			SetRootField("_lockedSites", new[] { SiteType.Ships });
			Send(MoveDirection.Right);
			Assert.Same(shipButtons[1].button.gameObject, FocusManager.selectedGameObject);
			Assert.Empty(EngineLoop.exceptions);
		}
	}
}
