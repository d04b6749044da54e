using strange.extensions.mediation.impl;
using UnityEngine;
using UnityEngine.UI;

namespace Zennolia
{
	/// <summary>
	/// Scene references for the droid pack popup: the pack's title and icon, the buy button with
	/// the price, and a close button.
	/// </summary>
	public class DroidPackDetailsView : View
	{
		public GameObject frame;
		public LocalizationController titleLabel;
		public Image icon;
		public BuyItemButton buyButton;
		public Button closeButton;
	}
}
