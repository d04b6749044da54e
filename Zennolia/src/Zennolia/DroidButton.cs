/*
 * A reusable droid portrait button. Create loads the prefab from Resources and places it under an
 * anchor. Awake wires the Unity button to OnButton, which forwards the click to whatever callback
 * the latest RefreshData stored. RefreshData binds a droid (or null for an empty slot) and picks
 * the background colour, background icon and corner badges. It does this by using each enum value
 * as an index into the serialized arrays bgColors, bgIcons and badgeIcons.
 */
using System;
using Shell;
using UnityEngine;
using UnityEngine.UI;

namespace Zennolia
{
	/// <summary>
	/// A droid's portrait button: its icon on a background of the screen's colour, with a badge in
	/// each corner; an empty slot shows the background alone.
	/// </summary>
	public class DroidButton : MonoBehaviour
	{
		/// <summary>
		/// Each value is an index into bgColors, so the array order set in the inspector must match
		/// this order.
		/// </summary>
		public enum BgColor
		{
			Laboratory,
			Collection,
		}

		public enum BgIcon
		{
			Laboratory,
			Collection,
		}

		/// <summary>
		/// Each value is an index into badgeIcons, with none at index 0. A badge set to none is
		/// hidden.
		/// </summary>
		public enum BadgeIcon
		{
			none,
			New,
			Equipped,
			Repairing,
			Lab,
		}

		public const string kPrefabPath = "UI/DroidButton";

		public Button button;
		public Image icon;
		public Image background;
		public Image backgroundIcon;
		public Image badgeLeft;
		public Image badgeRight;
		public GameObject selection;
		public Color[] bgColors = new Color[0];
		public Sprite[] bgIcons = new Sprite[0];
		public Sprite[] badgeIcons = new Sprite[0];

		protected Action<DroidButton> _onButton;

		public DroidData droidData { get; protected set; }

		public bool hasDroidData
		{
			get { return droidData != null; }
		}

		/// <summary>
		/// Returns null when no prefab is found at kPrefabPath. SetParent with false keeps the
		/// prefab's local layout under the anchor.
		/// </summary>
		public static DroidButton Create(Transform atAnchor, bool stretchToFit = false)
		{
			DroidButton droidButton = null;
			var prefab = Resources.Load<DroidButton>(kPrefabPath);
			if (prefab != null)
			{
				GameObject go = Instantiate(prefab.gameObject);
				go.SetActive(true);
				go.transform.SetParent(atAnchor, false);
				droidButton = go.GetComponent<DroidButton>();
				RectTransform rt = go.GetComponent<RectTransform>();
				// Anchors from 0 to 1 with a zero sizeDelta make the rect fill its parent exactly.
				if (stretchToFit && rt != null)
				{
					rt.anchorMin = Vector2.zero;
					rt.anchorMax = Vector2.one;
					rt.sizeDelta = Vector2.zero;
				}
			}
			return droidButton;
		}

		protected void Awake()
		{
			if (button != null)
			{
				// Clicks before the first RefreshData do nothing, because _onButton is still null.
				button.onClick.AddListener(OnButton);
			}
		}

		protected void OnButton()
		{
			if (_onButton != null)
			{
				_onButton(this);
			}
		}

		public void RefreshData(DroidData droidData, bool interactable, bool selected, BgColor bgColor, BgIcon bgIcon, BadgeIcon leftBadge, BadgeIcon rightBadge, Action<DroidButton> onButton)
		{
			this.droidData = droidData;
			_onButton = onButton;
			if (button != null)
			{
				button.interactable = interactable;
			}
			if (icon != null)
			{
				icon.enabled = droidData != null;
				// GetTemplate is only reached for a non-null droid. An empty slot hides the icon
				// and clears its sprite.
				icon.sprite = droidData != null ? droidData.GetTemplate().Icon : null;
			}
			// An index outside the array leaves the previous value. For example, Collection (1)
			// needs at least two colours, or else the background keeps its old colour.
			if (background != null && (int)bgColor < bgColors.Length)
			{
				background.color = bgColors[(int)bgColor];
			}
			if (backgroundIcon != null && (int)bgIcon < bgIcons.Length)
			{
				backgroundIcon.sprite = bgIcons[(int)bgIcon];
			}
			SetBadge(badgeLeft, leftBadge);
			SetBadge(badgeRight, rightBadge);
			if (selection != null)
			{
				selection.SetActive(selected);
			}
		}

		protected void SetBadge(Image badge, BadgeIcon badgeIcon)
		{
			if (badge == null)
			{
				return;
			}
			badge.gameObject.SetActive(badgeIcon != BadgeIcon.none);
			// The sprite is only set when the index fits the array. For example, Lab (4) needs
			// five sprites; with fewer, the badge shows its old sprite.
			if ((int)badgeIcon < badgeIcons.Length)
			{
				badge.sprite = badgeIcons[(int)badgeIcon];
			}
		}
	}
}
