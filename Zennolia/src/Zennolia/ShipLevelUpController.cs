/*
 * Shows a ship's new level in a stacked popup and hands control back to whoever opened it once it
 * closes. A PopupType.ShipLevelUp event with ShipLevelUpContent stores the content, writes the
 * level and queues a show request. PopupController's WillShow and DidShow then reveal the frame
 * and play the level-up sound. OK queues a dismiss with no check, so it always closes.
 */
using Shell;
using strange.extensions.dispatcher.eventdispatcher.api;
using strange.extensions.mediation.impl;

namespace Zennolia
{
	/// <summary>
	/// Mediator for the ship level-up popup: shows the new level until OK, and calls the content
	/// back once it has hidden, so the mission results tally goes on.
	/// </summary>
	public class ShipLevelUpController : EventMediator
	{
		public const PopupType kPopupType = PopupType.ShipLevelUp;

		[Inject] public ShipLevelUpView view { get; set; }

		protected ShipLevelUpContent _content;

		public override void OnRegister()
		{
			dispatcher.AddListener(PopupType.ShipLevelUp, Show);
			dispatcher.AddListener(PopupEvent.WillShow, OnWillShow);
			dispatcher.AddListener(PopupEvent.DidShow, OnDidShow);
			dispatcher.AddListener(PopupEvent.DidHide, OnDidHide);

			view.okButton.onClick.AddListener(OnDismiss);

			ShowFrame(false);
		}

		public override void OnRemove()
		{
			dispatcher.RemoveListener(PopupType.ShipLevelUp, Show);
			dispatcher.RemoveListener(PopupEvent.WillShow, OnWillShow);
			dispatcher.RemoveListener(PopupEvent.DidShow, OnDidShow);
			dispatcher.RemoveListener(PopupEvent.DidHide, OnDidHide);

			view.okButton.onClick.RemoveListener(OnDismiss);
		}

		protected virtual void OnDismiss()
		{
			dispatcher.Dispatch(ShellEvent.SoundEvent, SoundEvent.PopupOkButton);
			dispatcher.Dispatch(PopupRequest.Dismiss, PopupType.ShipLevelUp);
		}

		protected virtual void Show(IEvent evt)
		{
			var content = evt.data as ShipLevelUpContent;
			if (content != null)
			{
				_content = content;
				// Only the new level is displayed; the old level and the template id in the
				// content are not read here.
				view.levelText.text = content.newLevel.ToString();
				dispatcher.Dispatch(PopupRequest.Show, new PopupRequestContext(PopupType.ShipLevelUp));
			}
		}

		protected virtual void OnWillShow(IEvent evt)
		{
			if ((PopupType)evt.data == PopupType.ShipLevelUp)
			{
				ShowFrame(true);
			}
		}

		protected virtual void OnDidShow(IEvent evt)
		{
			if ((PopupType)evt.data == PopupType.ShipLevelUp)
			{
				dispatcher.Dispatch(ShellEvent.SoundEvent, SoundEvent.ShipLevelUpPopup);
			}
		}

		protected virtual void OnDidHide(IEvent evt)
		{
			if ((PopupType)evt.data == PopupType.ShipLevelUp)
			{
				ShowFrame(false);
				// PopupController dispatches DidHide after removing the popup from its stack, so
				// the callback runs with this popup already gone. Any show request the callback
				// makes is queued and taken on a later frame.
				if (_content != null)
				{
					_content.Callback();
				}
			}
		}

		protected virtual void ShowFrame(bool show)
		{
			view.frame.SetActive(show);
		}
	}
}
