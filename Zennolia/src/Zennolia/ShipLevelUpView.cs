using strange.extensions.mediation.impl;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Zennolia
{
	/// <summary>
	/// Scene references for the ship level-up popup.
	/// </summary>
	public class ShipLevelUpView : View
	{
		public GameObject frame;
		public Button okButton;
		public TextMeshProUGUI levelText;
	}
}
