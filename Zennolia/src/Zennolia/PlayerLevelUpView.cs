/*
 * Holds the player level-up popup's frame, its two dismiss buttons and its level label.
 */
using strange.extensions.mediation.impl;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Zennolia
{
	public class PlayerLevelUpView : View
	{
		public GameObject frame;
		public Button closeButton;
		public Button okButton;
		public TextMeshProUGUI levelText;
	}
}
