/*
 * Holds the scene references for the cross-device selection popup, such as the frame, the close,
 * help and choice buttons and the two profile panels, and fills those panels. The device panel
 * shows only the shared profile fields, and the cloud panel also gets a last-played label.
 */
using UnityEngine;
using UnityEngine.UI;
using strange.extensions.mediation.impl;
using TMPro;
using Zennolia;

public class CrossDeviceSelectionView : View
{
	public GameObject frame;
	public Button closeButton;
	public Button helpButton;

	[Header("Device")]
	public CrossDevicePlayerInfoDisplay devicePlayerInfo;
	public Button chooseDeviceButton;

	[Header("Cloud")]
	public CrossDevicePlayerInfoDisplay cloudPlayerInfo;
	public TextMeshProUGUI playDurationLabel;
	public Button chooseCloudButton;


	public void SetLocalAccountData(string playerName, long level, long currentExp, long expToNextLevel)
	{
		devicePlayerInfo.SetData(playerName, level, currentExp, expToNextLevel);
	}

	public void SetRemoteAccountData(string playerName, long level, long currentExp, long expToNextLevel,
	                                 System.TimeSpan timeSinceLastLogin)
	{
		cloudPlayerInfo.SetData(playerName, level, currentExp, expToNextLevel);

		// The label is built from the localized label text, a colon and a line break, followed by
		// the localized past-time format with the formatted duration put in.
		string lastPlayedString = LocalizationController.LocalizeString(LocalizationKey.Label_LastPlayed);
		string sinceSinceLoginFormat = LocalizationController.LocalizeString(LocalizationKey.Label_PastTimeFormat);

		string sinceLastLogin = ZennoliaSettings.FormatDuration(timeSinceLastLogin);

		playDurationLabel.text = string.Format("{0}:\n{1}", lastPlayedString, string.Format(sinceSinceLoginFormat, sinceLastLogin));
	}
}
