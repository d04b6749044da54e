/*
 * Shows one ship's sprite, level and power on a button and reports that ship when it is pressed;
 * whether it is selected is set from outside through SetSelected.
 */
using System;
using Shell;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Zennolia
{
	/// <summary>
	/// One owned ship in the ships site's list: its icon, level and power. Its first child carries
	/// the Button.
	/// </summary>
	public class ShipButton : MonoBehaviour
	{
		public Button button;
		public Image icon;
		public TextMeshProUGUI levelText;
		public TextMeshProUGUI powerText;
		public GameObject selection;

		protected bool _isSelected;

		public event Action<ShipData> onButtonPressed;

		public ShipData shipData { get; protected set; }

		protected void Awake()
		{
			if (button != null)
			{
				button.onClick.AddListener(OnButton);
			}
		}

		protected void OnButton()
		{
			// A press before SetData, or with no listener, does nothing.
			if (onButtonPressed != null && shipData != null)
			{
				onButtonPressed(shipData);
			}
		}

		public void SetData(ShipData shipData, IGameDataService gameDataService, IPlayerDataService playerDataService)
		{
			this.shipData = shipData;
			if (icon != null)
			{
				icon.sprite = shipData.Icon;
			}
			if (levelText != null)
			{
				levelText.text = shipData.Level.ToString();
			}
			if (powerText != null)
			{
				// Power is worked out by the ship itself from the player data service.
				powerText.text = shipData.GetPower(playerDataService).ToString();
			}
		}

		public void SetSelected(bool selected)
		{
			// The flag is kept even when no selection object is set, so IsSelected still answers
			// correctly.
			_isSelected = selected;
			if (selection != null)
			{
				selection.SetActive(selected);
			}
		}

		public bool IsSelected()
		{
			return _isSelected;
		}
	}
}
