/*
 * Runs the shop screen. It fills the view's category panels from the shop-data and IAP callbacks.
 * It turns item-button taps into purchase popups or direct purchase calls, and reports each
 * outcome through dispatched events and error popups. OnRegister hooks view delegates, service
 * events and dispatcher listeners, and OnRemove unhooks the same set, so any handler added to one
 * must be added to the other. Droid rotations are cached so a later tap during the droid-pack
 * tutorial can swap in the tutorial entry. A visited bookmark makes the next transition into the
 * shop skip its scroll-to-top reset once.
 */
using strange.extensions.command.impl;
using UnityEngine;
using Shell;
using strange.extensions.mediation.api;
using strange.extensions.command.api;
using UnityEngine.UI;
using System.Collections.Generic;
using System;
using UnityEngine.Purchasing;
using UnityEngine.Assertions;
using strange.extensions.dispatcher.eventdispatcher.api;
using UnityEngine.Serialization;
using UnityEngine.Events;

namespace Zennolia
{
    public class ShopController: SiteController
	{
        /// <summary>
        /// One id is used to register, unregister and dismiss the build-droid badge, so all three
        /// calls must keep passing this same value.
        /// </summary>
        public static readonly string kBuildDroidPackBadgeId = "build-droid-pack";
        
		[Inject]
		public ShopView view { get; set; }
		[Inject]
		public IShopDataService shopDataService { get; set; }
		[Inject]
		public IPlayerDataService playerDataService { get; set; }
		[Inject]
		public IGameDataService gameDataService { get; set; }
        [Inject]
        public IIAPService iapService { get; set; }
        [Inject]
        public INotificationsService notificationsService { get; set; }

		public override SiteType siteType { get { return SiteType.Shop; } }
		/// <summary>
		/// Set on the first transition into the shop and never cleared, so the entry sound and
		/// animation play only once for this mediator.
		/// </summary>
		protected bool didAnimate { get; set; }
        /// <summary>
        /// Written by OnGoToBookmark and read and reset by OnZennoliaTransition; any value other
        /// than Bookmark.None suppresses one ScrollToTop.
        /// </summary>
        protected Bookmark _lastBookmarkVisited;
        /// <summary>
        /// Holds the last rotation array passed to OnDroidRotationUpdated, including null. Slots 1
        /// and 2 are shown as buttons, and the whole array is searched for the tutorial entry.
        /// </summary>
        protected DroidRotationTemplate[] _droidRotations;
        /// <summary>
        /// Holds the badge registered for the slot-2 button so the next rotation update can
        /// unregister it before making a new one.
        /// </summary>
        protected NotificationBadge buildDroidNotificationBadge;

        public override void OnRegister()
		{
			base.OnRegister();

			view.onItemButton += OnItemButton;
			view.getInventoryCount += GetInventoryCount;
			view.isAffordable += IsAffordable;

			shopDataService.OnDroidRotationUpdated += OnDroidRotationUpdated;
			iapService.ListenForPurchaseItems(OnIapUpdated);
			shopDataService.OnShopBundleUpdated += OnShopBundleUpdated;


            dispatcher.AddListener(ZennoliaRequest.Transition, OnZennoliaTransition);
            dispatcher.AddListener(ZennoliaRequest.GoToBookmark, OnGoToBookmark);
            dispatcher.AddListener(PopupEvent.WillShow, OnPopupWillShow);
            dispatcher.AddListener(PopupEvent.DidHide, OnPopupDidHide);

            playerDataService.OnPlayerDataDidChange += OnPlayerDataDidChange;
            playerDataService.onAffordableDidChange += OnAffordableDidChange;
            playerDataService.onFlagDidChange += OnPlayerFlagDidChange;
            // The flag handler ignores its key and reads the unlock flag itself, so calling it
            // with an empty key applies the current state right away.
            OnPlayerFlagDidChange(string.Empty);
        }

		public override void OnRemove()
		{
			base.OnRemove();

			view.onItemButton -= OnItemButton;
			view.getInventoryCount -= GetInventoryCount;
			view.isAffordable -= IsAffordable;


			shopDataService.OnDroidRotationUpdated -= OnDroidRotationUpdated;
			iapService.UnlistenForPurchaseItems(OnIapUpdated);
			shopDataService.OnShopBundleUpdated -= OnShopBundleUpdated;

            dispatcher.RemoveListener(ZennoliaRequest.Transition, OnZennoliaTransition);
            dispatcher.RemoveListener(ZennoliaRequest.GoToBookmark, OnGoToBookmark);
            dispatcher.RemoveListener(PopupEvent.WillShow, OnPopupWillShow);
            dispatcher.RemoveListener(PopupEvent.DidHide, OnPopupDidHide);

            playerDataService.OnPlayerDataDidChange -= OnPlayerDataDidChange;
            playerDataService.onAffordableDidChange -= OnAffordableDidChange;
            playerDataService.onFlagDidChange -= OnPlayerFlagDidChange;
        }

        protected virtual void OnDroidRotationUpdated(DroidRotationTemplate[] droidRotations)
        {
            // Caching comes before the null check, so a null update still replaces the cached
            // array while leaving the droid panel as it was.
            this._droidRotations = droidRotations;

            if(droidRotations != null)
            {
                IShopItemButton firstDroid = null;
                IShopItemButton secondDroid = null;

                // Clearing first keeps repeated rotation updates from stacking duplicate buttons
                // in the droid panel.
                view.ClearShopPanel(ShopBundle.CategoryType.Droid);

                // The old badge is unregistered before a new one may be created, so the service
                // does not keep a badge whose button was just cleared.
                if(buildDroidNotificationBadge != null)
                {
                    notificationsService.UnregisterBadge(NotificationBadgeCategory.Shop, kBuildDroidPackBadgeId, buildDroidNotificationBadge);
                }

                // The array needs at least three elements because slot 2 is read directly. Slot
                // 2's button is added before slot 1's, and slot 0 is not shown here.
                if(droidRotations[2] != null)
                {
                    secondDroid = view.Add(droidRotations[2]);
                }

                if(droidRotations[1] != null)
                {
                    firstDroid = view.Add(droidRotations[1]);
                }

                if(secondDroid != null)
                {
                    // The cast assumes view.Add returns a DroidPackItemButton for a rotation
                    // template. Any other button type gives a null anchor reference here.
                    RectTransform anchor = (secondDroid as DroidPackItemButton).badgeAnchor;
                    buildDroidNotificationBadge = NotificationBadge.Create(anchor);
                    notificationsService.RegisterBadge(NotificationBadgeCategory.Shop, kBuildDroidPackBadgeId, buildDroidNotificationBadge);
                }

                if(firstDroid != null)
                {
                    // Each update builds a fresh button, so the tutorial target is attached again
                    // to the new slot-1 button every time.
                    TutorialTarget tutorialTarget = firstDroid.gameObject.AddComponent<TutorialTarget>();
                    tutorialTarget.RegisterTarget(TutorialTargets.DroidPackButton);

                }
            }
        }

        protected virtual void OnShopBundleUpdated(IDictionary<ShopBundle.CategoryType, List<ShopBundle>> categorizedShopBundles)
        {
            // A null dictionary leaves all three panels untouched. The dictionary indexers below
            // throw if the BoltOn, Boost or Salvage key is missing, so each key must be present,
            // even with an empty list.
            if (categorizedShopBundles != null)
            {
                view.ClearShopPanel(ShopBundle.CategoryType.BoltOn);
                view.ClearShopPanel(ShopBundle.CategoryType.Boost);
                view.ClearShopPanel(ShopBundle.CategoryType.Salvage);


                List<ShopBundle> boltOnBundles = categorizedShopBundles[ShopBundle.CategoryType.BoltOn];
                for(int i = 0; i < boltOnBundles.Count; i ++)
                {
                    view.Add(boltOnBundles[i]);
                }

                List<ShopBundle> boostBundles = categorizedShopBundles[ShopBundle.CategoryType.Boost];
                for(int i = 0; i < boostBundles.Count; i ++)
                {
                    view.Add(boostBundles[i]);
                }


                List<ShopBundle> salvageBundles = categorizedShopBundles[ShopBundle.CategoryType.Salvage];
                for(int i = 0; i < salvageBundles.Count; i ++)
                {
                    view.Add(salvageBundles[i]);
                }
            }
        }

        protected virtual void OnIapUpdated(IList<IapTemplate> iapList)
		{
            // IAP products fill the CrashCoin panel. An empty list clears that panel, while null
            // leaves it untouched.
            if (iapList != null)
            {
                view.ClearShopPanel(ShopBundle.CategoryType.CrashCoin);

                for (int i = 0; i < iapList.Count; i++)
                {
                    view.Add(iapList[i]);
                }
            }
        }

        /// <summary>
        /// Called back from the consumable and salvage popups. The purchase request and the
        /// pocketing dispatch happen only when the bundle is confirmed affordable. Pocketing is
        /// dispatched straight after the request, without waiting for its outcome.
        /// </summary>
        protected virtual void OnPurchaseItem(IBundleContext bundleContext)
        {
            ShopBundle shopBundle = bundleContext.shopBundle;

            if (ZennoliaController.IsConfirmedAffordable(shopBundle))
			{
				shopDataService.Purchase(
                    shopBundle,
                    HandlePurchaseNeedsToWait,
					HandlePurchaseSuccess,
					HandlePurchaseFail);

                dispatcher.Dispatch(ZennoliaRequest.Pocketing, bundleContext.pocketingContext);
			}
		}

		/// <summary>
		/// The droid overload needs both affordability and a free droid slot. If either check
		/// fails, nothing is dispatched and no message is shown.
		/// </summary>
		protected void OnPurchaseItem(DroidRotationTemplate droidRotationTemplate)
		{

			if (ZennoliaController.IsConfirmedAffordable(droidRotationTemplate) && ZennoliaController.HasConfirmedAvailableDroidSlot())
			{
				shopDataService.BuyDroid(
					droidRotationTemplate,
					HandlePurchaseNeedsToWait,
					HandleDroidPurchaseSuccess,
					HandleDroidPurchaseFail);
			}
        }


        /// <summary>
        /// Works as a synchronous query: a listener is expected to fill rectTransform during
        /// Dispatch, and that field is returned afterwards.
        /// </summary>
        protected virtual RectTransform GetPocketingDestination(PocketingTarget pocketingTarget)
        {
            PocketingTargetRequest pocketingTargetRequest = new PocketingTargetRequest(pocketingTarget);
            dispatcher.Dispatch(ZennoliaRequest.PocketingTarget, pocketingTargetRequest);
            return pocketingTargetRequest.rectTransform;
        }

        /// <summary>
        /// Checks the item as an IAP, then a shop bundle, then a droid rotation, then a health
        /// bundle, and handles only the first match. The button sound plays after every tap, even
        /// when nothing matches.
        /// </summary>
        protected virtual void OnItemButton(IShopItemButton shopItemButton)
		{
            IPurchasable purchasable = shopItemButton.item;

			HealthBundle healthBundle = purchasable as HealthBundle;
			IapTemplate iapTemplate = purchasable as IapTemplate;
			ShopBundle shopBundle = purchasable as ShopBundle;
			DroidRotationTemplate droidRotationTemplate = purchasable as DroidRotationTemplate;
           
            SwitchIapButton switchIapButton = shopItemButton as SwitchIapButton;

            if (iapTemplate != null)
			{
				iapService.Purchase(
                    iapTemplate.TemplateId,
                    HandlePurchaseNeedsToWait,
					HandlePurchaseSuccess,
					HandleIAPPurchaseFail);
			}
            else
            if (shopBundle != null)              
			{
                switch(shopBundle.Category)
                {
                    case ShopBundle.CategoryType.Boost:
                    case ShopBundle.CategoryType.BoltOn:
                        // BoltOn and Boost share the same consumable popup and differ only in
                        // title, so only these two categories reach this branch.
                        string titleText = 
                            shopBundle.Category == ShopBundle.CategoryType.BoltOn ? 
                                LocalizationKey.Title_BuyBoltOn :
                                LocalizationKey.Title_BuyBoost;

                        RectTransform itemUI = shopItemButton.transform as RectTransform;
                        dispatcher.Dispatch(
                            PopupType.BuyConsumable,
                            new BuyConsumableContent(
                                shopBundle,
                                titleText,
                                itemUI,
                                OnPurchaseItem));


                        break;

                    // The salvage popup is given the info-bar salvage destination, resolved now at
                    // tap time. Droid and CrashCoin bundles match no case and open no popup.
                    case ShopBundle.CategoryType.Salvage:
                       

                        dispatcher.Dispatch(
                            PopupType.BuyItem,
                            new BuyItemContent(
                                shopBundle,
                                GetPocketingDestination(PocketingTarget.InfoBar_Salvage),
                                OnPurchaseItem));
                        break;

                }

			}
			else
            if (droidRotationTemplate != null)
			{
                DroidRotationTemplate targetDroidRotationTemplate = droidRotationTemplate;

                // During the droid-pack tutorial the popup shows the tutorial rotation in place of
                // the tapped one. If several entries match, the last one wins; if none does, the
                // tapped template stays. The tapped template is still passed as the third
                // argument.
                if (Singleton<TutorialManager>.Instance.isTutorialActive && Singleton<TutorialManager>.Instance.activeTutorial.id == TutorialKeys.DroidPackPurchase)
                {
                    for (var i = 0; i < _droidRotations.Length; i++)
                    {
                        if (_droidRotations[i] == null)
                        {
                            continue;
                        }

                        if(_droidRotations[i].Type == DroidShopId.Tutorial)
                        {
                            targetDroidRotationTemplate = _droidRotations[i];
                        }
                    }

                }

                dispatcher.Dispatch(PopupType.DroidPackDetails, new DroidPackDetailsContent(
                    targetDroidRotationTemplate, OnPurchaseItem, droidRotationTemplate));
            }
            else if(healthBundle != null)
            {
                // Health bundles skip any popup and request a repair of the ship in the current
                // loadout, with no callbacks.
                long shipId = playerDataService.GetLoadout().shipId;
                playerDataService.RepairShipRequest(shipId, false, null, null);
               
            }


			DoSound(SoundEvent.Button);
		}

		protected void HandlePurchaseNeedsToWait()
		{
			// Each completion handler below dispatches ShopEvent.RequestDone first, which matches
			// the event passed here as the loading popup's payload.
			dispatcher.Dispatch(PopupType.Loading, ShopEvent.RequestDone);
		}
        

		protected void HandlePurchaseSuccess(PlayerChange inventoryChange)
		{
			dispatcher.Dispatch(ShopEvent.RequestDone);
		}

		protected void HandlePurchaseFail(ResponseStatus status)
		{
			dispatcher.Dispatch(ShopEvent.RequestDone);
			dispatcher.Dispatch(
        		PopupType.ErrorMessage, 
        		new ErrorMessageContent(
        			LocalizationKey.Label_Error,
        			string.Format(LocalizationController.LocalizeString(LocalizationKey.Msg_PurchaseError), status),
					showCloseButton: true,
					onClose: null));
		}

		protected void HandleIAPPurchaseFail(PurchaseFailureReason failureReason)
		{

            dispatcher.Dispatch(ShopEvent.RequestDone);
            // A user cancel only ends the request. Every other reason shows the localized purchase
            // error with the reason formatted into it.
            switch (failureReason)
			{
				case PurchaseFailureReason.UserCancelled:
					break;
				default:
					dispatcher.Dispatch(
						PopupType.ErrorMessage, 
						new ErrorMessageContent(
							LocalizationKey.Label_Error,
							string.Format(LocalizationController.LocalizeString(LocalizationKey.Msg_PurchaseError), failureReason),
							showCloseButton: true,
							onClose: null));
					break;
			}
		}

		protected void HandleDroidPurchaseSuccess(DroidRotationTemplate droidRotationTemplate, PlayerChange inventoryChange)
		{
			dispatcher.Dispatch(ShopEvent.RequestDone);

            // Buying a Build pack dismisses the badge registered in OnDroidRotationUpdated, using
            // the same id.
            if(droidRotationTemplate.Type == DroidShopId.Build)
            {
                notificationsService.DismissBadgeNotification(NotificationBadgeCategory.Shop, kBuildDroidPackBadgeId, true);
            }

            // Dispatch one unboxing event per new-droid...gathered from the inventoryChange
            foreach (DroidData droid in inventoryChange.Delta.Droids.Values)
			{
				dispatcher.Dispatch(
					PopupType.DroidUnboxing, 
					new DroidUnboxingContent(droidRotationTemplate, droid));
			}
		}

		protected void HandleDroidPurchaseFail(ResponseStatus status)
		{
			dispatcher.Dispatch(ShopEvent.RequestDone);
			dispatcher.Dispatch(
				PopupType.ErrorMessage, 
				new ErrorMessageContent(
					LocalizationKey.Label_Error,
					string.Format(LocalizationController.LocalizeString(LocalizationKey.Msg_PurchaseError), status),
					showCloseButton: true,
					onClose: null));
		}

        protected void OnPlayerDataDidChange(PlayerChange change)
        {
            // Counts are refreshed only when consumables changed; other player changes are ignored
            // here.
            if (change.Changes.Has(PlayerChangeMask.Consumables))
            {
                view.UpdateInventoryCounts();
            }
        }

        protected virtual void OnPlayerFlagDidChange(string flagKey)
        {
            view.SetDroidShopUnlocked(playerDataService.GetFlag(TutorialFlags.DroidShopUnlocked));
        }

        protected void OnAffordableDidChange()
        {
            view.UpdatePlayerCurrency(playerDataService);
        }

        protected virtual void OnZennoliaTransition(IEvent evt)
        {
            // Transitions to other sites return at once, and a locked shop site does nothing at
            // all.
            if ((SiteType)evt.data != siteType) { return; }

            if (!ZennoliaController.IsSiteLocked(siteType))
            {
                // For example, after GoToBookmark(ShoppingForDroids) scrolls to the droid panel,
                // the next shop transition sees the bookmark, keeps the scroll position and resets
                // the bookmark to None. The transition after that scrolls to the top again.
                if (_lastBookmarkVisited == Bookmark.None)
                {
                    ScrollToTop();
                }
                else
                {
                    _lastBookmarkVisited = Bookmark.None;
                }

                if (!didAnimate && ((SiteType)evt.data) == siteType)
                {
                    didAnimate = true;
                    dispatcher.Dispatch(ShellEvent.SoundEvent, SoundEvent.ShopEntry);

                    view._animation.Play();
                }
            }
        }

        protected void OnPopupWillShow(IEvent evt)
        {
            PopupType popup = (PopupType)evt.data;

            // Only the Empty popup type toggles scrolling, disabled on show and re-enabled on
            // hide, so the two handlers must keep matching conditions.
            if (popup == PopupType.Empty)
            {
                view.scrollRect.enabled = false;
            }
        }

        protected void OnPopupDidHide(IEvent evt)
        {
            PopupType popup = (PopupType)evt.data;

            if (popup == PopupType.Empty)
            {
                view.scrollRect.enabled = true;
            }
        }

        protected void DoSound(SoundEvent soundEvent)
		{
			// Button sounds go through the root dispatcher, while the entry sound in
			// OnZennoliaTransition goes through this mediator's own dispatcher.
			ServicesManager.rootDispatcher.Dispatch(ShellEvent.SoundEvent, soundEvent);
		}

		public virtual int GetInventoryCount(IPurchasable item)
		{
			return playerDataService.GetInventoryCount(item);
		}

		public virtual bool IsAffordable(IPurchasable item)
		{
			return playerDataService.IsAffordable(item);
		}

        protected virtual void OnGoToBookmark(IEvent evt)
        {
            OnGoToBookmark((Bookmark)evt.data);
        }

        protected virtual void OnGoToBookmark(Bookmark bookmark)
        {
            // Bookmarks not listed here neither scroll nor change _lastBookmarkVisited, so they do
            // not stop the next scroll-to-top.
            switch (bookmark)
            {
                case Bookmark.ShoppingForCrashCoins:
                    ScrollTo(ShopBundle.CategoryType.CrashCoin);
                    _lastBookmarkVisited = bookmark;
                    break;
                case Bookmark.ShoppingForConsumables:
                    ScrollTo(ShopBundle.CategoryType.Boost);
                    _lastBookmarkVisited = bookmark;
                    break;
                case Bookmark.ShoppingForDroids:
                    ScrollTo(ShopBundle.CategoryType.Droid);
                    _lastBookmarkVisited = bookmark;
                    break;
                case Bookmark.ShoppingForSalvage:
                    ScrollTo(ShopBundle.CategoryType.Salvage);
                    _lastBookmarkVisited = bookmark;
                    break;
            }

        }

        public virtual void ScrollToTop()
        {
            ScrollRect scrollRect = view.scrollRect;
            // In a ScrollRect, a normalized y of 1 is the top of the content and an x of 0 is the
            // left edge.
            scrollRect.normalizedPosition = new Vector2(0f, 1f);
        }

        public virtual void ScrollTo(ShopBundle.CategoryType category)
        {
            // If the panel's transform is not a RectTransform, the cast yields null and no scroll
            // takes place.
            RectTransform catergoryRectTransform = view.GetShopPanel(category).transform as RectTransform;
            if(catergoryRectTransform != null)
            {
                ZennoliaController.ScrollTo(view.scrollRect, catergoryRectTransform);
            }

        }
	}
}
