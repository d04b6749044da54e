using Shell;
using UnityEngine;
using UnityEngine.UI;

namespace Zennolia
{
	/// <summary>
	/// A ship's loadout in three groups (body, weapons, droids); the side groups (weapons and
	/// droids) show only when asked for.
	/// </summary>
	public class ShipLoadoutPanel : MonoBehaviour
	{
		public const string kPrefabPath = "UI/ShipLoadoutPanel";

		public Image shipIcon;
		public Transform bodyGroup;
		public Transform weaponGroup;
		public Transform droidGroup;

		public ShipData shipData { get; protected set; }

		public static ShipLoadoutPanel Create(Transform atAnchor, bool showSideGroups)
		{
			ShipLoadoutPanel panel = null;
			var prefab = Resources.Load<ShipLoadoutPanel>(kPrefabPath);
			if (prefab != null)
			{
				GameObject go = Instantiate(prefab.gameObject);
				go.SetActive(true);
				go.transform.SetParent(atAnchor, false);
				panel = go.GetComponent<ShipLoadoutPanel>();
				if (panel.weaponGroup != null)
				{
					panel.weaponGroup.parent.gameObject.SetActive(showSideGroups);
				}
				if (panel.droidGroup != null)
				{
					panel.droidGroup.parent.gameObject.SetActive(showSideGroups);
				}
			}
			return panel;
		}

		/// <summary>
		/// The ship's icon, and one icon per droid of the ship's offensive loadout in the droid
		/// group; the group's other places are hidden.
		/// </summary>
		public void SetLoadout(IPlayerDataService playerDataService, IGameDataService gameDataService, ShipData shipData)
		{
			this.shipData = shipData;
			if (shipIcon != null)
			{
				shipIcon.sprite = shipData.Icon;
			}
			int droid = 0;
			ShipLoadout loadout = shipData.OffensiveLoadout;
			if (loadout != null)
			{
				foreach (DroidData droidData in playerDataService.GetDroids(loadout.droidIds).Values)
				{
					SetIcon(droidGroup, droid++, droidData.GetTemplate().Icon);
				}
			}
			HideFrom(droidGroup, droid);
		}

		protected static void SetIcon(Transform group, int index, Sprite sprite)
		{
			if (group == null || index >= group.childCount)
			{
				return;
			}
			Transform child = group.GetChild(index);
			child.gameObject.SetActive(true);
			Image image = child.GetComponent<Image>();
			if (image != null)
			{
				image.sprite = sprite;
			}
		}

		protected static void HideFrom(Transform group, int index)
		{
			if (group == null)
			{
				return;
			}
			for (int i = index; i < group.childCount; i++)
			{
				group.GetChild(i).gameObject.SetActive(false);
			}
		}
	}
}
