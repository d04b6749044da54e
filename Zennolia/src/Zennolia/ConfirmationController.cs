/*
 * Shows a yes/no popup on request and reports the answer. A dispatcher event of this controller's
 * popupType that carries a ConfirmationContent is stored and copied into the view, and then a show
 * request goes to the popup system. WillShow and DidHide events for the same type turn the frame
 * on and off. Each button passes its answer to the stored content, plays the button sound and asks
 * for the popup to close: confirm with Dismiss, cancel with DismissCanceled.
 */
using Shell;
using strange.extensions.dispatcher.eventdispatcher.api;
using strange.extensions.mediation.impl;

namespace Zennolia
{
	/// <summary>
	/// Mediator for the yes/no popup: each button calls the content back with its answer and
	/// closes; the content chooses which buttons show.
	/// </summary>
	public class ConfirmationController : EventMediator
	{
		public const PopupType kPopupType = PopupType.Confirmation;

		[Inject] public ConfirmationView view { get; set; }

		protected ConfirmationContent _content;

		/// <summary>
		/// The popup type this mediator listens for and shows.
		/// </summary>
		protected virtual PopupType popupType
		{
			get { return PopupType.Confirmation; }
		}

		public override void OnRegister()
		{
			// Listening on popupType instead of the constant lets a subclass that overrides it run
			// the same flow under its own popup type.
			dispatcher.AddListener(popupType, Show);
			dispatcher.AddListener(PopupEvent.WillShow, OnWillShow);
			dispatcher.AddListener(PopupEvent.DidHide, OnDidHide);
			view.confirmButton.onClick.AddListener(OnConfirm);
			view.cancelButton.onClick.AddListener(OnCancel);

			// The frame stays hidden until a WillShow for this popup type arrives.
			ShowFrame(false);
		}

		public override void OnRemove()
		{
			dispatcher.RemoveListener(popupType, Show);
			dispatcher.RemoveListener(PopupEvent.WillShow, OnWillShow);
			dispatcher.RemoveListener(PopupEvent.DidHide, OnDidHide);
			view.confirmButton.onClick.RemoveListener(OnConfirm);
			view.cancelButton.onClick.RemoveListener(OnCancel);
		}

		protected virtual void Show(IEvent evt)
		{
			var content = evt.data as ConfirmationContent;
			if (content != null)
			{
				// The view is filled before the show request goes out. Event data that is not a
				// ConfirmationContent is ignored, and then no popup is requested.
				InitContent(content);
				dispatcher.Dispatch(PopupRequest.Show, new PopupRequestContext(popupType));
			}
		}

		protected virtual void OnWillShow(IEvent evt)
		{
			// WillShow reaches every popup mediator with a PopupType as data, so only events for
			// this type act here.
			if ((PopupType)evt.data == popupType)
			{
				ShowFrame(true);
			}
		}

		protected virtual void OnDidHide(IEvent evt)
		{
			if ((PopupType)evt.data == popupType)
			{
				ShowFrame(false);
			}
		}

		protected virtual void ShowFrame(bool show)
		{
			view.frame.SetActive(show);
		}

		protected virtual void InitContent(ConfirmationContent content)
		{
			_content = content;
			view.titleLabel.keyCache = content.titleKey;
			view.messageLabel.keyCache = content.msgKey;
			view.confirmButton.gameObject.SetActive(content.showConfirmButton);
			view.cancelButton.gameObject.SetActive(content.showCancelButton);
		}

		protected virtual void OnConfirm()
		{
			// This relies on Show having stored _content. The answer is handed to the content
			// before the dismiss request is dispatched.
			_content.Callback(true);
			dispatcher.Dispatch(ShellEvent.SoundEvent, SoundEvent.Button);
			dispatcher.Dispatch(PopupRequest.Dismiss, popupType);
		}

		protected virtual void OnCancel()
		{
			_content.Callback(false);
			dispatcher.Dispatch(ShellEvent.SoundEvent, SoundEvent.Button);
			dispatcher.Dispatch(PopupRequest.DismissCanceled, popupType);
		}
	}
}
