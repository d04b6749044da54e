using Shell;
using strange.extensions.dispatcher.eventdispatcher.api;
using strange.extensions.mediation.impl;
using Zennolia;

/// <summary>
/// Mediator for the cross-device yes/no popup: it shows the content's title and message and the
/// buttons the content asks for; each button calls the content back with its answer and closes.
/// </summary>
public class CrossDeviceConfirmationController : EventMediator
{
	public const PopupType kPopupType = PopupType.CrossDeviceConfirmation;

	[Inject]
	public CrossDeviceConfirmationView view { get; set; }

	protected ConfirmationContent _content;

	public override void OnRegister()
	{
		dispatcher.AddListener(PopupType.CrossDeviceConfirmation, Show);
		dispatcher.AddListener(PopupEvent.WillShow, OnWillShow);
		dispatcher.AddListener(PopupEvent.DidHide, OnDidHide);

		view.confirmButton.onClick.AddListener(OnConfirm);
		view.cancelButton.onClick.AddListener(OnCancel);

		ShowFrame(false);
	}

	public override void OnRemove()
	{
		dispatcher.RemoveListener(PopupType.CrossDeviceConfirmation, Show);
		dispatcher.RemoveListener(PopupEvent.WillShow, OnWillShow);
		dispatcher.RemoveListener(PopupEvent.DidHide, OnDidHide);

		view.confirmButton.onClick.RemoveListener(OnConfirm);
		view.cancelButton.onClick.RemoveListener(OnCancel);
	}

	protected virtual void OnConfirm()
	{
		_content.Callback(true);
		dispatcher.Dispatch(ShellEvent.SoundEvent, SoundEvent.PopupOkButton);
		dispatcher.Dispatch(PopupRequest.Dismiss, PopupType.CrossDeviceConfirmation);
	}

	protected virtual void OnCancel()
	{
		_content.Callback(false);
		dispatcher.Dispatch(ShellEvent.SoundEvent, SoundEvent.PopupDismissButton);
		dispatcher.Dispatch(PopupRequest.DismissCanceled, PopupType.CrossDeviceConfirmation);
	}

	protected virtual void Show(IEvent evt)
	{
		ConfirmationContent content = evt.data as ConfirmationContent;
		if (content != null)
		{
			InitContent(content);
			dispatcher.Dispatch(PopupRequest.Show, new PopupRequestContext(PopupType.CrossDeviceConfirmation));
		}
	}

	protected virtual void OnWillShow(IEvent evt)
	{
		if ((PopupType)evt.data == PopupType.CrossDeviceConfirmation)
		{
			ShowFrame(true);
		}
	}

	protected virtual void OnDidHide(IEvent evt)
	{
		if ((PopupType)evt.data == PopupType.CrossDeviceConfirmation)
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
}
