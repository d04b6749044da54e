/*
 * Builds a ship icon from a Resources prefab under an anchor and fills it with a ship's sprite and
 * level; either UI field may be left unset.
 */
using Shell;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Zennolia
{
	/// <summary>
	/// The player's ship: its icon for its tier and its level.
	/// </summary>
	public class PlayerShipIcon : MonoBehaviour
	{
		public const string kPrefabPath = "UI/PlayerShipIcon";

		public Image icon;
		public TextMeshProUGUI levelText;

		public static PlayerShipIcon Create(Transform atAnchor, bool stretchToFit = false)
		{
			PlayerShipIcon shipIcon = null;
			var prefab = Resources.Load<PlayerShipIcon>(kPrefabPath);
			// With no prefab at kPrefabPath nothing is built and null is returned.
			if (prefab != null)
			{
				GameObject go = Instantiate(prefab.gameObject);
				go.SetActive(true);
				// Passing false keeps the prefab's local layout rather than its world position.
				go.transform.SetParent(atAnchor, false);
				shipIcon = go.GetComponent<PlayerShipIcon>();
				RectTransform rt = go.GetComponent<RectTransform>();
				// Stretching anchors the icon to the whole parent with a zero size delta, so it
				// fills the anchor exactly; without it the prefab's own size stays.
				if (stretchToFit && rt != null)
				{
					rt.anchorMin = Vector2.zero;
					rt.anchorMax = Vector2.one;
					rt.sizeDelta = Vector2.zero;
				}
			}
			return shipIcon;
		}

		public void RefreshData(ShipData shipData)
		{
			if (icon != null)
			{
				icon.sprite = shipData.Icon;
			}
			if (levelText != null)
			{
				levelText.text = shipData.Level.ToString();
			}
		}
	}
}
