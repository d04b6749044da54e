/*
 * Shows the player's friend code in a popup that PopupController stacks and hides. A
 * PopupType.PlayerSearch event that carries PlayerSearchContent fills the text and queues a show
 * request. PopupController later broadcasts WillShow and DidHide with the popup type, and the
 * frame is toggled only when that type matches. Close queues a canceled dismiss, and since no
 * dismiss check is passed, that dismiss always goes through.
 */
using Shell;
using strange.extensions.dispatcher.eventdispatcher.api;
using strange.extensions.mediation.impl;

namespace Zennolia
{
	/// <summary>
	/// Mediator for the player search popup: shows the player's own friend code, the one others
	/// search for, until it is closed.
	/// </summary>
	public class PlayerSearchController : EventMediator
	{
		public const PopupType kPopupType = PopupType.PlayerSearch;

		[Inject] public PlayerSearchView view { get; set; }

		[Inject] public IPlayerDataService playerDataService { get; set; }

		public override void OnRegister()
		{
			dispatcher.AddListener(PopupType.PlayerSearch, Show);
			dispatcher.AddListener(PopupEvent.WillShow, OnWillShow);
			dispatcher.AddListener(PopupEvent.DidHide, OnDidHide);

			view.closeButton.onClick.AddListener(OnDismissCanceled);

			// The frame stays hidden from registration until PopupController announces WillShow
			// for this type.
			ShowFrame(false);
		}

		public override void OnRemove()
		{
			dispatcher.RemoveListener(PopupType.PlayerSearch, Show);
			dispatcher.RemoveListener(PopupEvent.WillShow, OnWillShow);
			dispatcher.RemoveListener(PopupEvent.DidHide, OnDidHide);

			view.closeButton.onClick.RemoveListener(OnDismissCanceled);
		}

		protected virtual void OnDismissCanceled()
		{
			dispatcher.Dispatch(ShellEvent.SoundEvent, SoundEvent.PopupDismissButton);
			dispatcher.Dispatch(PopupRequest.DismissCanceled, PopupType.PlayerSearch);
		}

		protected virtual void Show(IEvent evt)
		{
			if (evt.data is PlayerSearchContent)
			{
				// The code is read on every show, so a later open shows the current one. If the
				// popup is already on the stack, PopupController keeps its place and sends no new
				// WillShow, but this text is still refreshed.
				view.friendCodeText.text = playerDataService.GetFriendCode().ToString();
				dispatcher.Dispatch(PopupRequest.Show, new PopupRequestContext(PopupType.PlayerSearch));
			}
		}

		protected virtual void OnWillShow(IEvent evt)
		{
			if ((PopupType)evt.data == PopupType.PlayerSearch)
			{
				ShowFrame(true);
			}
		}

		protected virtual void OnDidHide(IEvent evt)
		{
			if ((PopupType)evt.data == PopupType.PlayerSearch)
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
