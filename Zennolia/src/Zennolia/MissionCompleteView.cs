/*
 * Holds the scene references the mission-complete controller fills and toggles: the frame, three
 * backgrounds, the OK button, and the clear time, experience, salvage and crystal widgets.
 */
using System;
using strange.extensions.mediation.impl;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Zennolia
{
	public class MissionCompleteView : View
	{
		public GameObject frame;
		public GameObject successBackground;
		public GameObject expertSuccessBackground;
		public GameObject failureBackground;

		[Header("Buttons")]
		public Button okButton;

		[Header("Clear Time")]
		public TextMeshProUGUI clearTimeText;
		
		[Header("Player Experience")]
		public RectTransform playerExpAnchor;
		public TextMeshProUGUI playerExpText;
		public TextMeshProUGUI playerLevelText;

		[Header("Ship Experience")]
		public RectTransform shipExpAnchor;
		public RectTransform shipIconAnchor;
		public TextMeshProUGUI shipExpText;
		
		[Header("Salvage")]
		public TextMeshProUGUI salvageText;
		
		[Header("Crystal")]
		public GameObject crystalRoot;
		public Image crystalIcon;
		public Sprite crystalEmptySprite;
		public GameObject crystalLost;

		/// <summary>
		/// Not serialized, because the controller creates these bars and the ship icon at runtime
		/// in OnRegister under the matching anchors.
		/// </summary>
		[NonSerialized] public SlicedProgressBar	playerExpBar;
		[NonSerialized] public SlicedProgressBar	shipExpBar;
		[NonSerialized] public PlayerShipIcon		shipIcon;

	}
}
