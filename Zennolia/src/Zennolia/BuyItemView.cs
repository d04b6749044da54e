using strange.extensions.mediation.impl;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Zennolia
{
	/// <summary>
	/// Scene references for the popup that buys a salvage bundle: its title, name and icon, the buy
	/// button with the price, and a close button.
	/// </summary>
	public class BuyItemView : View
	{
		public GameObject frame;
		public LocalizationController titleLabel;
		public TextMeshProUGUI nameText;
		public Image icon;
		public BuyItemButton buyButton;
		public Button closeButton;
	}
}
