using System.Collections;
using strange.extensions.context.api;
using strange.extensions.dispatcher.eventdispatcher.api;
using Shell;
using UnityEngine;
using UnityEngine.UI;

namespace Zennolia
{
	/// <summary>
	/// Root of the Zennolia menus, on the root GameObject. Holds the common icons and the shared
	/// widget prefabs and settings, moves between sites on ZennoliaRequest.Transition and runs the
	/// curtains on the ZennoliaViewRequest curtain requests.
	/// </summary>
	public class ZennoliaController : MonoBehaviour
	{
		protected static ZennoliaController _instance;

		[SerializeField]
		protected Sprite[] _commonIcons = new Sprite[0];
		[SerializeField]
		protected AlertArrow _alertPrefab;
		[SerializeField]
		protected CountdownTimer _countdownTimerPrefab;
		[SerializeField]
		protected CountdownTimerDisplaySettings[] _countdownTimerDisplaySettings = new CountdownTimerDisplaySettings[0];
		[SerializeField]
		protected AnimationCurve _alertBounceCurve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);
		[SerializeField]
		protected float _alertBounceDuration = 1f;
		[SerializeField]
		protected float _alertBounceHeight = 10f;
		[SerializeField]
		protected float _curtainDuration = 0.5f;
		[SerializeField]
		protected Sprite[] _droidClassIcons = new Sprite[0];
		/// <summary>
		/// Sites that the menus do not open yet.
		/// </summary>
		[SerializeField]
		protected SiteType[] _lockedSites = new SiteType[0];

		[SerializeField]
		protected BuyItemButton _buyItemButtonPrefab;
		[SerializeField]
		protected ConsumableItemButton _consumableItemButtonPrefab;
		[SerializeField]
		protected ConsumableItemToggle _consumableItemTogglePrefab;
		[SerializeField]
		protected CrystalButton _crystalButtonPrefab;
		[SerializeField]
		protected CrystalStatusPanel _crystalStatusPanelPrefab;

		[Inject(ContextKeys.CONTEXT_DISPATCHER)]
		public IEventDispatcher dispatcher { get; set; }

		public SiteType currentSite { get; protected set; }
		public CurtainState curtainState { get; protected set; }
		public CurtainDoorsState curtainDoorsState { get; protected set; }

		public static AlertArrow alertPrefab { get { return _instance != null ? _instance._alertPrefab : null; } }
		public static CountdownTimer countdownTimerPrefab { get { return _instance != null ? _instance._countdownTimerPrefab : null; } }
		public static AnimationCurve alertBounceCurve { get { return _instance != null ? _instance._alertBounceCurve : null; } }
		public static float alertBounceDuration { get { return _instance != null ? _instance._alertBounceDuration : 1f; } }
		public static float alertBounceHeight { get { return _instance != null ? _instance._alertBounceHeight : 0f; } }
		public static BuyItemButton buyItemButtonPrefab { get { return _instance != null ? _instance._buyItemButtonPrefab : null; } }
		public static ConsumableItemButton consumableItemButtonPrefab { get { return _instance != null ? _instance._consumableItemButtonPrefab : null; } }
		public static ConsumableItemToggle consumableItemTogglePrefab { get { return _instance != null ? _instance._consumableItemTogglePrefab : null; } }
		public static CrystalButton crystalButtonPrefab { get { return _instance != null ? _instance._crystalButtonPrefab : null; } }
		public static CrystalStatusPanel crystalStatusPanelPrefab { get { return _instance != null ? _instance._crystalStatusPanelPrefab : null; } }

		protected virtual void Awake()
		{
			_instance = this;
		}

		protected virtual void OnDestroy()
		{
			if (_instance == this)
			{
				_instance = null;
			}
			if (dispatcher != null)
			{
				dispatcher.RemoveListener(ZennoliaRequest.Transition, OnTransition);
				dispatcher.RemoveListener(ZennoliaViewRequest.CurtainOpen, OnCurtainOpen);
				dispatcher.RemoveListener(ZennoliaViewRequest.CurtainClose, OnCurtainClose);
				dispatcher.RemoveListener(ZennoliaViewRequest.CurtainDoorsOpen, OnCurtainDoorsOpen);
				dispatcher.RemoveListener(ZennoliaViewRequest.CurtainDoorsClose, OnCurtainDoorsClose);
			}
		}

		[PostConstruct]
		public void PostConstruct()
		{
			dispatcher.AddListener(ZennoliaRequest.Transition, OnTransition);
			dispatcher.AddListener(ZennoliaViewRequest.CurtainOpen, OnCurtainOpen);
			dispatcher.AddListener(ZennoliaViewRequest.CurtainClose, OnCurtainClose);
			dispatcher.AddListener(ZennoliaViewRequest.CurtainDoorsOpen, OnCurtainDoorsOpen);
			dispatcher.AddListener(ZennoliaViewRequest.CurtainDoorsClose, OnCurtainDoorsClose);
		}

		/// <summary>
		/// Null while no controller is loaded or when the icon has no sprite.
		/// </summary>
		public static Sprite GetCommonIcon(CommonIcon icon)
		{
			if (_instance == null || (int)icon >= _instance._commonIcons.Length)
			{
				return null;
			}
			return _instance._commonIcons[(int)icon];
		}

		/// <summary>
		/// The icon of a resource item id ("crashCoin", "salvage", "droidPart", with their free
		/// and paid variants); null for other ids.
		/// </summary>
		public static Sprite GetCommonIcon(string itemId)
		{
			switch (itemId)
			{
				case "crashCoin":
				case "freeCrashCoin":
				case "paidCrashCoin":
					return GetCommonIcon(CommonIcon.CrashCoin);
				case "salvage":
				case "freeSalvage":
				case "paidSalvage":
					return GetCommonIcon(CommonIcon.Salvage);
				case "droidPart":
					return GetCommonIcon(CommonIcon.DroidParts);
			}
			return null;
		}

		public static Sprite GetDroidClassIcon(DroidClass droidClass)
		{
			if (_instance == null || (int)droidClass >= _instance._droidClassIcons.Length)
			{
				return null;
			}
			return _instance._droidClassIcons[(int)droidClass];
		}

		/// <summary>
		/// True when the player can pay for the item. Otherwise it offers to go to the shop for
		/// the missing currency and returns false.
		/// </summary>
		public static bool IsConfirmedAffordable(IPurchasable item)
		{
			if (ServicesManager.playerDataService.IsAffordable(item))
			{
				return true;
			}
			bool coins = item.Cost != null && item.Cost.Item.ToLower().Contains("crashcoin");
			Bookmark bookmark = coins ? Bookmark.ShoppingForCrashCoins : Bookmark.ShoppingForSalvage;
			Confirm(coins ? LocalizationKey.Title_NotEnoughCrashCoins : LocalizationKey.Title_NotEnoughSalvage, bookmark);
			return false;
		}

		/// <summary>
		/// True when a droid slot is free. Otherwise it offers to go to the shop for more slots and
		/// returns false.
		/// </summary>
		public static bool HasConfirmedAvailableDroidSlot()
		{
			if (ServicesManager.playerDataService.HasAvailableDroidSlot())
			{
				return true;
			}
			Confirm(LocalizationKey.Title_NoDroidSlots, Bookmark.ShoppingForDroidSlots);
			return false;
		}

		protected static void Confirm(string titleKey, Bookmark bookmark)
		{
			if (_instance == null)
			{
				return;
			}
			IEventDispatcher dispatcher = _instance.dispatcher;
			dispatcher.Dispatch(PopupType.Confirmation, new ConfirmationContent(titleKey, LocalizationKey.Msg_GoToShop, confirmed =>
			{
				if (confirmed)
				{
					dispatcher.Dispatch(ZennoliaRequest.Transition, SiteType.Shop);
					dispatcher.Dispatch(ZennoliaRequest.GoToBookmark, bookmark);
				}
			}, true, true));
		}

		public static bool IsSiteLocked(SiteType site)
		{
			return _instance != null && System.Array.IndexOf(_instance._lockedSites, site) >= 0;
		}

		/// <summary>
		/// Scrolls so that the target's top edge is at the top of the viewport, as far as the
		/// content allows.
		/// </summary>
		public static void ScrollTo(ScrollRect scrollRect, RectTransform target)
		{
			RectTransform content = scrollRect.content;
			RectTransform viewport = scrollRect.viewport != null ? scrollRect.viewport : scrollRect.transform as RectTransform;
			float scrollable = content.rect.height - viewport.rect.height;
			float top = content.InverseTransformPoint(target.TransformPoint(new Vector3(0f, target.rect.yMax, 0f))).y;
			float fromTop = content.rect.yMax - top;
			float y = scrollable > 0f ? 1f - Mathf.Clamp01(fromTop / scrollable) : 1f;
			scrollRect.normalizedPosition = new Vector2(scrollRect.normalizedPosition.x, y);
		}

		/// <summary>
		/// Null when no settings are given for the style.
		/// </summary>
		public static CountdownTimerDisplaySettings GetCountdownTimerDisplaySettings(CountdownTimerStyle style)
		{
			if (_instance != null)
			{
				foreach (var settings in _instance._countdownTimerDisplaySettings)
				{
					if (settings != null && settings.style == style)
					{
						return settings;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// SiteSelected at once, then SiteArrived and SiteEvent.Ready on the next frame, each with
		/// the SiteType. Leaving the story mission site takes down what the mission built (the
		/// level, its pilot and the mission), as the scene change does in the engine.
		/// </summary>
		protected void OnTransition(IEvent evt)
		{
			StartCoroutine(Transition((SiteType)evt.data));
		}

		protected IEnumerator Transition(SiteType site)
		{
			if (currentSite == SiteType.StoryMission && site != SiteType.StoryMission && LevelDirector.Exists)
			{
				LevelDirector director = LevelDirector.Instance;
				Entity pilot = director.GetPlayer();
				if (pilot)
				{
					Destroy(pilot.gameObject);
				}
				if (director.level != null)
				{
					Destroy(director.level.dungeon.builder.gameObject);
					director.level = null;
				}
				foreach (Mission mission in FindObjectsOfType<Mission>())
				{
					Destroy(mission.gameObject);
				}
			}
			dispatcher.Dispatch(ZennoliaEvent.SiteSelected, site);
			yield return null;
			currentSite = site;
			dispatcher.Dispatch(ZennoliaEvent.SiteArrived, site);
			dispatcher.Dispatch(SiteEvent.Ready, site);
		}

		protected void OnCurtainOpen(IEvent evt)
		{
			StartCoroutine(MoveCurtain(CurtainState.Opening, CurtainState.Opened));
		}

		protected void OnCurtainClose(IEvent evt)
		{
			StartCoroutine(MoveCurtain(CurtainState.Closing, CurtainState.Closed));
		}

		protected void OnCurtainDoorsOpen(IEvent evt)
		{
			StartCoroutine(MoveCurtainDoors(CurtainDoorsState.Opening, CurtainDoorsState.Open));
		}

		protected void OnCurtainDoorsClose(IEvent evt)
		{
			StartCoroutine(MoveCurtainDoors(CurtainDoorsState.Closing, CurtainDoorsState.Closed));
		}

		/// <summary>
		/// ZennoliaEvent.CurtainDidChange with the moving state, then with the end state once the
		/// curtain has moved for _curtainDuration.
		/// </summary>
		protected IEnumerator MoveCurtain(CurtainState moving, CurtainState end)
		{
			curtainState = moving;
			dispatcher.Dispatch(ZennoliaEvent.CurtainDidChange, moving);
			yield return new WaitForSeconds(_curtainDuration);
			curtainState = end;
			dispatcher.Dispatch(ZennoliaEvent.CurtainDidChange, end);
		}

		protected IEnumerator MoveCurtainDoors(CurtainDoorsState moving, CurtainDoorsState end)
		{
			curtainDoorsState = moving;
			dispatcher.Dispatch(ZennoliaEvent.CurtainDidChange, moving);
			yield return new WaitForSeconds(_curtainDuration);
			curtainDoorsState = end;
			dispatcher.Dispatch(ZennoliaEvent.CurtainDidChange, end);
		}
	}
}
