/*
 * Runs a blocking loading popup. A Loading event carries another event key; Show stores it and
 * requests the popup, with TryDismiss as its dismiss check. On WillShow, input switches to menu
 * space, any active mission is paused, and a listener for the stored event is added. When that
 * event fires, the listener is removed, the popup becomes dismissable and dismissal is requested.
 * DidHide undoes the input and pause changes.
 */
using strange.extensions.dispatcher.eventdispatcher.api;
using strange.extensions.mediation.impl;
using Shell;

namespace Zennolia {
    /// Provides a loading spinner popup indicating a system is doing something in the
    /// background. Allows push-pop to provide loading screens for multiple systems.
    public class LoadingController : EventMediator {
        public const PopupType kPopupType = PopupType.Loading;

        [Inject]
        public LoadingView view { get; set; }

        /// <summary>
        /// The event key to wait for. Show sets it and WillShow reads it, so a second Show before
        /// WillShow replaces it.
        /// </summary>
        protected object _dispatchEvent;
        protected bool _dismissable;

        public override void OnRegister() {
            dispatcher.AddListener(PopupType.Loading, Show);
            dispatcher.AddListener(PopupEvent.WillShow, OnWillShow);
            dispatcher.AddListener(PopupEvent.DidHide, OnDidHide);

            ShowFrame(false);
        }

        public override void OnRemove() {
            dispatcher.RemoveListener(PopupType.Loading, Show);
            dispatcher.RemoveListener(PopupEvent.WillShow, OnWillShow);
            dispatcher.RemoveListener(PopupEvent.DidHide, OnDidHide);
        }

        protected virtual void OnDismiss() {
            dispatcher.Dispatch(PopupRequest.Dismiss, PopupType.Loading);
        }

        protected virtual void Show(IEvent evt) {
            _dispatchEvent = evt.data;
            dispatcher.Dispatch(PopupRequest.Show, new PopupRequestContext(PopupType.Loading, TryDismiss));
        }

        protected virtual void OnWillShow(IEvent evt) {
            var popupType = (PopupType) evt.data;
            if (popupType == PopupType.Loading) {
                Singleton<InputManager>.Instance.PushInputSpaceForAllPlayers(Shell.InputSpaces.MenuSpace);
                if (Singleton<MissionManager>.Instance.activeMission != null) {
                    Singleton<PauseManager>.Instance.TryPause();
                }
                // Reset on every show, so the popup waits again until the stored event fires.
                _dismissable = false;
                dispatcher.AddListener(_dispatchEvent, OnDispatchFired);
                ShowFrame(true);
            }
        }

        protected virtual void OnDidHide(IEvent evt) {
            var popupType = (PopupType) evt.data;
            if (popupType == PopupType.Loading) {
                Singleton<InputManager>.Instance.PopInputSpaceForAllPlayers(Shell.InputSpaces.MenuSpace);
                ShowFrame(false);
                if (Singleton<MissionManager>.Instance.activeMission != null) {
                    Singleton<PauseManager>.Instance.TryUnpause();
                }
            }
        }

        protected virtual void ShowFrame(bool show) {
            view.frame.SetActive(show);
        }

        /// <summary>
        /// The popup system gets Wait until OnDispatchFired has run, and Dismiss after that.
        /// </summary>
        protected PopupRequest TryDismiss() {
            return _dismissable ?
                PopupRequest.Dismiss : PopupRequest.Wait;
        }

        protected void OnDispatchFired(IEvent evt) {
            // The listener is removed at once, so a single firing leads to a single dismissal.
            dispatcher.RemoveListener(evt.type, OnDispatchFired);
            _dismissable = true;
            OnDismiss();
        }
    }
}
