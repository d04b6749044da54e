using strange.extensions.mediation.impl;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Zennolia
{
	/// <summary>
	/// Scene references for the upgrade details popup.
	/// </summary>
	public class UpgradeDetailsView : View
	{
		public GameObject frame;
		public Image icon;
		public TextMeshProUGUI nameText;
		public TextMeshProUGUI descriptionText;
		public TextMeshProUGUI fragmentsText;
		public Button closeButton;
	}
}
