using UnityEngine;
using UnityEngine.UI;
using strange.extensions.mediation.impl;

/// <summary>
/// Scene references for the popup that asks before the cloud account is taken.
/// </summary>
public class CrossDeviceConfirmationView : View
{
	public GameObject frame;
	public LocalizationController titleLabel;
	public LocalizationController messageLabel;
	public Button confirmButton;
	public Button cancelButton;
}
