/*
 * Ships screen view. It holds the inspector references and builds the loadout panel in Initialize.
 * RefreshData then shows a ship's loadout, its tier portrait and its power.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Shell;

namespace Zennolia
{
	public class ShipsView : SiteView
	{
		[Header("Prefabs")]
		public GameObject shipButtonPrefab;
		
		[Header("UI Elements")]
		public Image portraitImage;
		public TextMeshProUGUI powerText;
		public Button repairButton;
		public Button statsButton;
		public Button testButton;
		public Transform shipLoadoutAnchor;
		public ScrollRect shipScrollRect;
		/// <summary>
		/// Not set in the inspector; Initialize creates it.
		/// </summary>
		[NonSerialized]
		public ShipLoadoutPanel shipLoadoutPanel;

		[Inject]
		public IPlayerDataService playerDataService { get; set; }

		[Inject]
		public IGameDataService gameDataService { get; set; }


		public void Initialize()
		{
			shipLoadoutPanel = ShipLoadoutPanel.Create(shipLoadoutAnchor, showSideGroups: true);
		}

		public void RefreshData(ShipData activeShip)
		{
			shipLoadoutPanel.SetLoadout(playerDataService, gameDataService, activeShip);
			// Portraits are indexed by Tier - 1, so tier 1 uses element 0, and Tier must be
			// between 1 and the number of names.
			portraitImage.sprite = ServicesManager.remoteAssetService.GetIcon(activeShip.GetTemplate().PortraitNames[activeShip.Tier - 1]);
			powerText.text = string.Format("POWER: {0}", activeShip.GetPower(playerDataService));
		}
	}
}
