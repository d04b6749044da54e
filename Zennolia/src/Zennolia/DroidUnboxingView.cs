using strange.extensions.mediation.impl;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Zennolia
{
	/// <summary>
	/// Scene references for the popup that shows a droid that came out of a bought pack: the
	/// pack's title, the droid's name and icon, and a continue button.
	/// </summary>
	public class DroidUnboxingView : View
	{
		public GameObject frame;
		public LocalizationController titleLabel;
		public TextMeshProUGUI nameText;
		public Image icon;
		public Button continueButton;
	}
}
