/*
 * Shows an error popup on request. An ErrorMessage event that carries an ErrorMessageContent is
 * stored, its title key, message text and close button visibility are set on the view, and then a
 * show request is sent. WillShow and DidHide for this type toggle the frame. Closing first runs
 * the content's onClose, if there is one, and then plays the button sound and sends Dismiss.
 */
using Shell;
using strange.extensions.dispatcher.eventdispatcher.api;
using strange.extensions.mediation.impl;

namespace Zennolia
{
	/// <summary>
	/// Mediator for the error popup: shows the message, with the close button only when the
	/// content allows it; closing calls the content's onClose.
	/// </summary>
	public class ErrorMessageController : EventMediator
	{
		public const PopupType kPopupType = PopupType.ErrorMessage;

		[Inject] public ErrorMessageView view { get; set; }

		protected ErrorMessageContent _content;

		public override void OnRegister()
		{
			dispatcher.AddListener(PopupType.ErrorMessage, Show);
			dispatcher.AddListener(PopupEvent.WillShow, OnWillShow);
			dispatcher.AddListener(PopupEvent.DidHide, OnDidHide);
			view.closeButton.onClick.AddListener(OnClose);

			// The frame stays hidden until a WillShow for ErrorMessage arrives.
			ShowFrame(false);
		}

		public override void OnRemove()
		{
			dispatcher.RemoveListener(PopupType.ErrorMessage, Show);
			dispatcher.RemoveListener(PopupEvent.WillShow, OnWillShow);
			dispatcher.RemoveListener(PopupEvent.DidHide, OnDidHide);
			view.closeButton.onClick.RemoveListener(OnClose);
		}

		protected virtual void Show(IEvent evt)
		{
			var content = evt.data as ErrorMessageContent;
			// Data of any other type is ignored and no popup is requested.
			if (content != null)
			{
				InitContent(content);
				dispatcher.Dispatch(PopupRequest.Show, new PopupRequestContext(PopupType.ErrorMessage));
			}
		}

		protected virtual void OnWillShow(IEvent evt)
		{
			// WillShow reaches every popup mediator, so only events for this type act here.
			if ((PopupType)evt.data == PopupType.ErrorMessage)
			{
				ShowFrame(true);
			}
		}

		protected virtual void OnDidHide(IEvent evt)
		{
			if ((PopupType)evt.data == PopupType.ErrorMessage)
			{
				ShowFrame(false);
			}
		}

		protected virtual void ShowFrame(bool show)
		{
			view.frame.SetActive(show);
		}

		protected virtual void InitContent(ErrorMessageContent content)
		{
			_content = content;
			view.titleLabel.keyCache = content.titleKey;
			view.messageText.text = content.message;
			// When showCloseButton is false the button is hidden, so OnClose cannot be reached
			// from this view.
			view.closeButton.gameObject.SetActive(content.showCloseButton);
		}

		protected virtual void OnClose()
		{
			// onClose is optional. It runs before the sound and the dismiss request, and _content
			// must already be set by Show.
			if (_content.onClose != null)
			{
				_content.onClose();
			}

			dispatcher.Dispatch(ShellEvent.SoundEvent, SoundEvent.Button);
			dispatcher.Dispatch(PopupRequest.Dismiss, PopupType.ErrorMessage);
		}
	}
}
