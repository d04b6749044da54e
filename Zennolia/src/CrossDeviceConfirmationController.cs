using Shell;
using Zennolia;

/// <summary>
/// Mediator for the cross-device yes/no popup: the yes/no popup's mediator under its own popup
/// type, with the popup's ok and dismiss sounds.
/// </summary>
public class CrossDeviceConfirmationController : ConfirmationController
{
	public new const PopupType kPopupType = PopupType.CrossDeviceConfirmation;

	protected override PopupType popupType
	{
		get { return PopupType.CrossDeviceConfirmation; }
	}

	protected override void OnConfirm()
	{
		_content.Callback(true);
		dispatcher.Dispatch(ShellEvent.SoundEvent, SoundEvent.PopupOkButton);
		dispatcher.Dispatch(PopupRequest.Dismiss, PopupType.CrossDeviceConfirmation);
	}

	protected override void OnCancel()
	{
		_content.Callback(false);
		dispatcher.Dispatch(ShellEvent.SoundEvent, SoundEvent.PopupDismissButton);
		dispatcher.Dispatch(PopupRequest.DismissCanceled, PopupType.CrossDeviceConfirmation);
	}
}
