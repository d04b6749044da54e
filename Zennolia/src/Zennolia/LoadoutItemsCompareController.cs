/*
 * Runs a two-panel comparison popup that shows either droid or upgrade comparison content and
 * forwards panel clicks to that content. A dispatcher event keyed by this popup type carries the
 * content: Show stores it, fills the view and asks the popup system to show it, passing
 * OnTryDismiss as the close callback. The popup lifecycle events toggle the frame and the view's
 * animating flag, and DidHide clears the stored content. Each frame, Update counts down any panel
 * timers against server time, and Refresh swaps or reloads panels while the popup stays open.
 */
using System;
using Valrinix;
using strange.extensions.context.api;
using strange.extensions.dispatcher.api;
using strange.extensions.dispatcher.eventdispatcher.api;
using strange.extensions.mediation.impl;
using strange.extensions.promise.api;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Shell;

namespace Zennolia
{
    public class LoadoutItemsCompareController : EventMediator
    {
        public const PopupType kPopupType = PopupType.LoadoutItemsCompare;
        /// <summary>
        /// Dispatch Refresh with new compare content to update the open popup in place instead of
        /// queuing another show.
        /// </summary>
        public enum Request { Refresh }

        #region Injected components
        [Inject] public LoadoutItemsCompareView view { get; set; }
        [Inject] public IGameDataService gameDataService { get; set; }
        #endregion

        #region Public properties
        /// <summary>
        /// Show and Refresh set one of these two fields, and Clear resets both when the popup
        /// hides.
        /// </summary>
        public virtual DroidsCompareContent droidContent { get; protected set; }
        public virtual UpgradesCompareContent upgradeContent { get; protected set; }

        /// <summary>
        /// Prefers droid content over upgrade content and returns null when neither is set, so
        /// every caller checks for null first.
        /// </summary>
        public virtual LoadoutItemsCompareContent content
        {
            get
            {
                if (droidContent != null)
                {
                    return droidContent;
                }
                else
                {
                    return upgradeContent;
                }
            }
        }
        #endregion

        #region MonoBehaviour callbacks
        /// <summary>
        /// Ticks every frame, but UpdateTimers returns at once while no content is stored.
        /// </summary>
        protected virtual void Update()
        {
            UpdateTimers();
        }
        #endregion

        #region Strange overrides
        /// <summary>
        /// Every listener added here must have a matching removal in OnRemove, or handlers keep
        /// running on a removed mediator. The frame starts hidden and becomes visible only on
        /// WillShow for this popup.
        /// </summary>
        public override void OnRegister()
        {
            dispatcher.AddListener(PopupType.LoadoutItemsCompare, Show);
            dispatcher.AddListener(PopupEvent.WillShow, OnWillShow);
            dispatcher.AddListener(PopupEvent.DidShow, OnDidShow);
            dispatcher.AddListener(PopupEvent.DidHide, OnDidHide);

            dispatcher.AddListener(LoadoutItemsCompareController.Request.Refresh, Refresh);

            view.panelLeft.closeButton.onClick.AddListener(OnDismissCanceled);
            view.panelRight.closeButton.onClick.AddListener(OnDismissCanceled);

            view.panelLeft.button1.onClick.AddListener(OnButton1Left);
            view.panelLeft.button2.onClick.AddListener(OnButton2Left);
            view.panelLeft.button3.onClick.AddListener(OnButton3Left);

            view.panelRight.button1.onClick.AddListener(OnButton1Right);
            view.panelRight.button2.onClick.AddListener(OnButton2Right);
            view.panelRight.button3.onClick.AddListener(OnButton3Right);

            view.panelLeft.onUpgradeButtonPressed += OnUpgradeButtonPressed;
            view.panelLeft.onDroidButtonPressed += OnDroidButtonPressed;

            view.panelRight.onUpgradeButtonPressed += OnUpgradeButtonPressed;
            view.panelRight.onDroidButtonPressed += OnDroidButtonPressed;

            ShowFrame(false);
        }

        /// <summary>
        /// Mirrors OnRegister one for one; keep the two lists in sync when adding buttons or
        /// events.
        /// </summary>
        public override void OnRemove()
        {
            base.OnRemove();
            dispatcher.RemoveListener(PopupType.LoadoutItemsCompare, Show);
            dispatcher.RemoveListener(PopupEvent.WillShow, OnWillShow);
            dispatcher.RemoveListener(PopupEvent.DidShow, OnDidShow);
            dispatcher.RemoveListener(PopupEvent.DidHide, OnDidHide);
            dispatcher.RemoveListener(LoadoutItemsCompareController.Request.Refresh, Refresh);
            
            view.panelLeft.closeButton.onClick.RemoveListener(OnDismissCanceled);
            view.panelRight.closeButton.onClick.RemoveListener(OnDismissCanceled);

            view.panelLeft.button1.onClick.RemoveListener(OnButton1Left);
            view.panelLeft.button2.onClick.RemoveListener(OnButton2Left);
            view.panelLeft.button3.onClick.RemoveListener(OnButton3Left);

            view.panelRight.button1.onClick.RemoveListener(OnButton1Right);
            view.panelRight.button2.onClick.RemoveListener(OnButton2Right);
            view.panelRight.button3.onClick.RemoveListener(OnButton3Right);
            
            view.panelLeft.onUpgradeButtonPressed -= OnUpgradeButtonPressed;
            view.panelLeft.onDroidButtonPressed -= OnDroidButtonPressed;

            view.panelRight.onUpgradeButtonPressed -= OnUpgradeButtonPressed;
            view.panelRight.onDroidButtonPressed -= OnDroidButtonPressed;
        }
        #endregion

        /// <summary>
        /// Sends the DismissCanceled request for this popup type; both close buttons call it, and
        /// so does OnButton when a content callback returns true.
        /// </summary>
        protected virtual void OnDismissCanceled()
        {
            dispatcher.Dispatch(PopupRequest.DismissCanceled, PopupType.LoadoutItemsCompare);
        }

        /// <summary>
        /// Called by the popup system when closing, through the context built in Show. It refreshes
        /// pocketing state and lets any stored content react before returning Dismiss, which it
        /// returns in every case.
        /// </summary>
        protected virtual PopupRequest OnTryDismiss()
        {
            RefreshPocketingContext();

            if (droidContent != null)
            {
                droidContent.OnButtonClose();
            }
            if (upgradeContent != null)
            {
                upgradeContent.OnButtonClose();
            }

            return PopupRequest.Dismiss;
        }
        
        /// <summary>
        /// Only droid or upgrade compare content is accepted; any other payload is ignored so no
        /// popup is requested.
        /// </summary>
        protected virtual void Show(IEvent evt)
        {
            if (evt.data is DroidsCompareContent)
            {
                var content = evt.data as DroidsCompareContent;
                InitContent(content);
                dispatcher.Dispatch(PopupRequest.Show, new PopupRequestContext(PopupType.LoadoutItemsCompare, OnTryDismiss));
            }
            else if (evt.data is UpgradesCompareContent)
            {
                var content = evt.data as UpgradesCompareContent;
                InitContent(content);
                dispatcher.Dispatch(PopupRequest.Show, new PopupRequestContext(PopupType.LoadoutItemsCompare, OnTryDismiss));
            }
            else
            {
                // Content not supported, do not queue!
            }
        }

        /// <summary>
        /// Popup events are broadcast for every popup type, so each lifecycle handler acts only
        /// when the payload is this popup's type.
        /// </summary>
        protected virtual void OnWillShow(IEvent evt)
        {
            var popupType = (PopupType)evt.data;
            if (popupType == PopupType.LoadoutItemsCompare)
            {
                view.isAnimatingIn = true;
                ShowFrame(true);
            }
        }

        protected virtual void OnDidShow(IEvent evt)
        {
            var popupType = (PopupType)evt.data;
            if (popupType == PopupType.LoadoutItemsCompare)
            {
                view.isAnimatingIn = false;
            }
        }

        /// <summary>
        /// Dropping the content here makes UpdateTimers and the button handlers no-ops until the
        /// next Show.
        /// </summary>
        protected virtual void OnDidHide(IEvent evt)
        {
            var popupType = (PopupType)evt.data;
            if (popupType == PopupType.LoadoutItemsCompare)
            {
                Clear();
                ShowFrame(false);
            }
        }

        protected virtual void ShowFrame(bool show)
        {
            view.frame.SetActive(show);
        }

        protected virtual void Clear()
        {
            droidContent = null;
            upgradeContent = null;
        }
        
        #region Init content
        /// <summary>
        /// A null argument still overwrites the field but leaves the view showing its previous
        /// data.
        /// </summary>
        protected virtual void InitContent(DroidsCompareContent content)
        {
            droidContent = content;
            
            if (droidContent != null)
            {
                view.RefreshData(droidContent);
            }
        }

        protected virtual void InitContent(UpgradesCompareContent content)
        {
            upgradeContent = content;
            
            if (upgradeContent != null)
            {
                view.RefreshData(upgradeContent);
            }
        }
        #endregion
        
        #region Buttons
        public virtual void OnButton1Left()
        {
            if (content != null)
            {
                OnButton(content.OnButton1Left);
            }
        }

        public virtual void OnButton2Left()
        {
            if (content != null)
            {
                OnButton(content.OnButton2Left);
            }
        }

        public virtual void OnButton3Left()
        {
            if (content != null)
            {
                OnButton(content.OnButton3Left);
            }
        }

        public virtual void OnButton1Right()
        {
            if (content != null)
            {
                OnButton(content.OnButton1Right);
            }
        }

        public virtual void OnButton2Right()
        {
            if (content != null)
            {
                OnButton(content.OnButton2Right);
            }
        }

        public virtual void OnButton3Right()
        {
            if (content != null)
            {
                OnButton(content.OnButton3Right);
            }
        }

        /// <summary>
        /// Pocketing state is refreshed before the callback so the content acts on the panels'
        /// current state. A null callback counts as false; a callback returning true leads to
        /// OnDismissCanceled.
        /// </summary>
        protected virtual void OnButton(Func<bool> cb)
        {
            RefreshPocketingContext();
            
            bool dismiss = false;
            if (cb != null)
            {
                // Since dismiss starts false, this stores the callback's result.
                dismiss |= cb();
            }
            if (dismiss)
            {
                OnDismissCanceled();
            }
        }
        
        /// <summary>
        /// Plays the open sound first, then opens the upgrade details popup built from the button's
        /// upgrade data and its template.
        /// </summary>
        protected void OnUpgradeButtonPressed(UpgradeButton upgradeButton)
        {
            var upgradeData = upgradeButton.upgradeData;
            
            dispatcher.Dispatch(ShellEvent.SoundEvent, SoundEvent.PopupOpen);
            dispatcher.Dispatch(PopupType.UpgradeDetails, new UpgradeDetailsContent(upgradeData.GetTemplate(), upgradeData));
        }

        /// <summary>
        /// Same pattern as the upgrade button, opening the droid details popup for the button's
        /// droid data.
        /// </summary>
        protected void OnDroidButtonPressed(DroidButton droidButton)
        {
            var data = droidButton.droidData;
            
            dispatcher.Dispatch(ShellEvent.SoundEvent, SoundEvent.PopupOpen);
            dispatcher.Dispatch(PopupType.DroidDetails, new DroidDetailsContent(data));
        }
        #endregion

        #region Refresh
        /// <summary>
        /// Expects the matching field to hold content from an earlier Show. The swap direction is
        /// checked against the old content before InitContent replaces it; if neither check
        /// matches, the panels stay in place and only the data is reloaded. Payloads of other types
        /// are ignored.
        /// </summary>
        protected virtual void Refresh(IEvent evt)
        {
            if (evt.data is DroidsCompareContent)
            {
                var content = evt.data as DroidsCompareContent;
                
                if (droidContent.IsSwappingToLeft(content))
                {
                    view.SwapPanel(true);
                }
                else if (droidContent.IsSwappingToRight(content))
                {
                    view.SwapPanel(false);
                }

                InitContent(content);
            }
            else if (evt.data is UpgradesCompareContent)
            {
                var content = evt.data as UpgradesCompareContent;
                
                if (upgradeContent.IsSwappingToLeft(content))
                {
                    view.SwapPanel(true);
                }
                else if (upgradeContent.IsSwappingToRight(content))
                {
                    view.SwapPanel(false);
                }

                InitContent(content);
            }
        }
        #endregion
        
        #region Timers
        /// <summary>
        /// Both panels are updated every frame; each skips itself unless its content enables a
        /// timer.
        /// </summary>
        protected virtual void UpdateTimers()
        {
            if (content == null)
            {
                return;
            }
            
            UpdateTimer(content.panelContentLeft, view.panelLeft);
            UpdateTimer(content.panelContentRight, view.panelRight);
        }

        /// <summary>
        /// Remaining time is end time minus server time. For example, an end time 90 seconds ahead
        /// gives 90 seconds remaining, and that TimeSpan also sets the third button's repair cost,
        /// formatted with thousands separators such as 1,250.
        /// </summary>
        protected void UpdateTimer(LoadoutItemsCompareContent.PanelContent panelContent, LoadoutItemsComparePanel panel)
        {
            if (panelContent != null && panelContent.useTimer)
            {
                var remaining = panelContent.endTime - Network.serverDateTime;
                panel.SetTimerText(remaining);

                var repairCost = gameDataService.GetDroidRepairCost(remaining);
                panel.button3CostLabel.text = repairCost.ToString("N0");
                
                // useTimer is cleared when the remaining time reaches zero, so the completion
                // callback and ShowTimer(false) run once.
                if (remaining.TotalSeconds <= 0)
                {
                    // Clearing the flag first means later frames skip this panel, so the
                    // completion callback and hiding the timer each happen once, even when
                    // remaining has already gone negative.
                    panelContent.useTimer = false;
                    if (panelContent.cbOnTimerCompleted != null)
                    {
                        panelContent.cbOnTimerCompleted(this);
                    }
                    panel.ShowTimer(false);
                }
            }
        }
        #endregion
        
        #region Pocketing
        /// <summary>
        /// Both panels are refreshed before any button callback or close handler runs.
        /// </summary>
        protected virtual void RefreshPocketingContext()
        {
            view.panelLeft.RefreshPocketingContext();
            view.panelRight.RefreshPocketingContext();
        }
        #endregion
    }
}
