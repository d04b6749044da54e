using strange.extensions.mediation.impl;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Zennolia
{
	/// <summary>
	/// Scene references for the droid details popup.
	/// </summary>
	public class DroidDetailsView : View
	{
		public GameObject frame;
		public Image icon;
		public TextMeshProUGUI nameText;
		public TextMeshProUGUI levelText;
		public LocalizationController classLabel;
		public Button closeButton;
	}
}
