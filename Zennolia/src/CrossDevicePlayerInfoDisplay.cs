using TMPro;
using UnityEngine;

using Zennolia;

/// <summary>
/// One account in the cross-device choice: its name, level and experience toward the next level.
/// </summary>
public class CrossDevicePlayerInfoDisplay : MonoBehaviour
{
	public TextMeshProUGUI nameText;
	public TextMeshProUGUI levelText;
	public TextMeshProUGUI expText;
	public SlicedProgressBar expBar;

	public void SetData(string playerName, long level, long currentExp, long expToNextLevel)
	{
		nameText.text = playerName;
		levelText.text = level.ToString();
		expText.text = string.Format("{0:N0} / {1:N0}", currentExp, expToNextLevel);
		if (expBar != null)
		{
			expBar.SetMaxValue(expToNextLevel);
			expBar.SetValue(currentExp);
		}
	}
}
