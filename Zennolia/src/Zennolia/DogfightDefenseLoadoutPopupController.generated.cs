/*
 * Connects the loadout popup view to the event dispatcher. OnRegister subscribes to the open
 * request and to the popup show and hide events, wires the close button and hides the frame.
 * OnRemove removes the same listeners. Show asks the popup system to show this popup type, then
 * dispatches a reparent request carrying the view's collection and loadout anchors. WillShow and
 * DidHide events carry a popup type, and the frame is shown or hidden only when that type is this
 * popup's.
 */
using UnityEngine;
using strange.extensions.injector;
using strange.extensions.mediation.impl;
using strange.extensions.dispatcher.eventdispatcher.api;

namespace Zennolia
{
	public class DogfightDefenseLoadoutPopupController : EventMediator
	{
		public const PopupType kPopupType = PopupType.ChangeDogfightDefenseLoadout;

		[Inject]
		public DogfightDefenseLoadoutPopupView view { get; set; }

		[Inject]
		public Shell.IPlayerDataService playerDataService { get; set; }

		public override void OnRegister()
		{
			dispatcher.AddListener(PopupType.ChangeDogfightDefenseLoadout, Show);
			dispatcher.AddListener(PopupEvent.WillShow, OnWillShow);
			dispatcher.AddListener(PopupEvent.DidHide, OnDidHide);

			view.closeBtn.onClick.AddListener(OnDismissCanceled);

			// The frame stays hidden until a matching WillShow event arrives.
			ShowFrame(false);
		}
			
		public override void OnRemove()
		{
			dispatcher.RemoveListener(PopupType.ChangeDogfightDefenseLoadout, Show);
			dispatcher.RemoveListener(PopupEvent.WillShow, OnWillShow);
			dispatcher.RemoveListener(PopupEvent.DidHide, OnDidHide);

			view.closeBtn.onClick.RemoveListener(OnDismissCanceled);
		}

		protected virtual void OnDismissCanceled () {
			// Closing is reported as a canceled dismiss, tagged with this popup's type.
			dispatcher.Dispatch(PopupRequest.DismissCanceled, PopupType.ChangeDogfightDefenseLoadout);
		}

		protected virtual void Show(IEvent evt)
		{
			// The request context passes this popup's type with null as its second value.
			dispatcher.Dispatch(PopupRequest.Show, new PopupRequestContext(PopupType.ChangeDogfightDefenseLoadout, null));

			UpgradesSiteReparentContext reparent = new UpgradesSiteReparentContext();
			reparent.collectionAnchor = view.collectionAnchor;
			reparent.loadoutAnchor = view.loadoutAnchor;
			dispatcher.Dispatch(UpgradesSiteEvent.Reparent, reparent);
		}

		protected virtual void OnWillShow(IEvent evt)
		{
			// evt.data is unboxed as an int and then converted, so events for other popups fall
			// through unchanged.
			PopupType kSelectedPopupType = (PopupType)(int)evt.data;
			if (kSelectedPopupType == PopupType.ChangeDogfightDefenseLoadout) {
				ShowFrame(true);
			}
		}

		// Occurs after the popup has been hidden.
		protected virtual void OnDidHide(IEvent evt)
		{
			PopupType kSelectedPopupType = (PopupType)(int)evt.data;
			if (kSelectedPopupType == PopupType.ChangeDogfightDefenseLoadout)
			{
				ShowFrame(false);
			}
		}

		protected virtual void ShowFrame(bool show)
		{
			view.frame.SetActive(show);
		}
	}
}
