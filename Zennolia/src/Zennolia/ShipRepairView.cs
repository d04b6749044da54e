using strange.extensions.mediation.impl;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Zennolia
{
	/// <summary>
	/// Scene references for the ship repair popup.
	/// </summary>
	public class ShipRepairView : View
	{
		public GameObject frame;
		public TextMeshProUGUI healthText;
		public TextMeshProUGUI costText;
		public Button repairButton;
		public Button closeButton;
	}
}
