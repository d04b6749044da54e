/*
 * A unit icon button. Create loads the prefab from Resources, places it under an anchor and can
 * stretch it to fill. SetEnemyUnit binds a template, or null, to the icon. Awake routes clicks to
 * the onButtonPressed event, which any number of listeners can join.
 */
using System;
using Shell;
using UnityEngine;
using UnityEngine.UI;

namespace Zennolia
{
	/// <summary>
	/// An enemy unit's (or a droid's ship's) icon button.
	/// </summary>
	public class EnemyUnitButton : MonoBehaviour
	{
		public const string kPrefabPath = "UI/EnemyUnitButton";

		public Button button;
		public Image icon;

		public event Action<EnemyUnitButton> onButtonPressed;

		public UnitTemplate unitTemplate { get; protected set; }

		/// <summary>
		/// Returns null when no prefab is found at kPrefabPath.
		/// </summary>
		public static EnemyUnitButton Create(Transform atAnchor, bool stretchToFit = false)
		{
			EnemyUnitButton unitButton = null;
			var prefab = Resources.Load<EnemyUnitButton>(kPrefabPath);
			if (prefab != null)
			{
				GameObject go = Instantiate(prefab.gameObject);
				go.SetActive(true);
				go.transform.SetParent(atAnchor, false);
				unitButton = go.GetComponent<EnemyUnitButton>();
				RectTransform rt = go.GetComponent<RectTransform>();
				if (stretchToFit && rt != null)
				{
					// Anchors from 0 to 1 with a zero sizeDelta make the rect fill its parent.
					rt.anchorMin = Vector2.zero;
					rt.anchorMax = Vector2.one;
					rt.sizeDelta = Vector2.zero;
				}
			}
			return unitButton;
		}

		protected void Awake()
		{
			if (button != null)
			{
				button.onClick.AddListener(OnButton);
			}
		}

		protected void OnButton()
		{
			// With no subscribers the event is null, so a click then does nothing.
			if (onButtonPressed != null)
			{
				onButtonPressed(this);
			}
		}

		public void SetEnemyUnit(UnitTemplate unitTemplate)
		{
			this.unitTemplate = unitTemplate;
			if (icon != null)
			{
				// A null template hides the icon and clears its sprite.
				icon.enabled = unitTemplate != null;
				icon.sprite = unitTemplate != null ? unitTemplate.Icon : null;
			}
		}

		public Button GetButton()
		{
			return button;
		}
	}
}
