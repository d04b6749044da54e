/*
 * Scene references that ShipStatsController fills with the ship's name, level and four stat
 * values, shows and hides through frame, and wires to the close button.
 */
using strange.extensions.mediation.impl;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Zennolia
{
	/// <summary>
	/// Scene references for the ship stats popup.
	/// </summary>
	public class ShipStatsView : View
	{
		public GameObject frame;
		public TextMeshProUGUI nameText;
		public TextMeshProUGUI levelText;
		public TextMeshProUGUI healthText;
		public TextMeshProUGUI shieldText;
		public TextMeshProUGUI primaryDamageText;
		public TextMeshProUGUI secondaryDamageText;
		public Button closeButton;
	}
}
