/*
 * Shows an upgrade's icon with optional overlays and a mini progress bar, and raises
 * onButtonPressed with itself on click. Create instantiates the prefab from Resources under an
 * anchor, and Awake then hooks the click and builds the mini bar stretched over progressBarAnchor.
 * SetUpgradeData goes through SetUpgradeTemplate, which clears upgradeData and hides the bar, and
 * then restores both. The unknown and unavailable overlays are set on their own, and neither
 * setter resets them.
 */
using System;
using Shell;
using UnityEngine;
using UnityEngine.UI;

namespace Zennolia
{
	/// <summary>
	/// An upgrade's icon button, with its blueprint progress; it can show an upgrade as unknown
	/// (not found yet) or unavailable (none).
	/// </summary>
	public class UpgradeButton : MonoBehaviour
	{
		public const string kPrefabPath = "UI/UpgradeButton";

		public Button button;
		public Image icon;
		public GameObject unknownRoot;
		public GameObject unavailableRoot;
		public RectTransform progressBarAnchor;

		/// <summary>
		/// Null when progressBarAnchor is unset or the mini prefab cannot be loaded; every use
		/// checks for null.
		/// </summary>
		protected SlicedProgressBar _progressBar;

		public event Action<UpgradeButton> onButtonPressed;

		public UpgradeTemplate upgradeTemplate { get; protected set; }
		public UpgradeData upgradeData { get; protected set; }

		/// <summary>
		/// Write-only; when there is no bar, the value is dropped.
		/// </summary>
		public bool showProgressBar
		{
			set
			{
				if (_progressBar != null)
				{
					_progressBar.gameObject.SetActive(value);
				}
			}
		}

		/// <summary>
		/// Returns null when the prefab cannot be loaded. With stretchToFit, the button anchors to
		/// the parent's corners with zero size delta, so it fills the anchor.
		/// </summary>
		public static UpgradeButton Create(Transform atAnchor, bool stretchToFit = false)
		{
			UpgradeButton upgradeButton = null;
			var prefab = Resources.Load<UpgradeButton>(kPrefabPath);
			if (prefab != null)
			{
				GameObject go = Instantiate(prefab.gameObject);
				go.SetActive(true);
				go.transform.SetParent(atAnchor, false);
				upgradeButton = go.GetComponent<UpgradeButton>();
				RectTransform rt = go.GetComponent<RectTransform>();
				if (stretchToFit && rt != null)
				{
					rt.anchorMin = Vector2.zero;
					rt.anchorMax = Vector2.one;
					rt.sizeDelta = Vector2.zero;
				}
			}
			return upgradeButton;
		}

		protected void Awake()
		{
			if (button != null)
			{
				button.onClick.AddListener(OnButton);
			}
			if (progressBarAnchor != null)
			{
				_progressBar = SlicedProgressBar.CreateMini(progressBarAnchor, true);
			}
		}

		protected void OnButton()
		{
			if (onButtonPressed != null)
			{
				onButtonPressed(this);
			}
		}

		public void SetUpgradeUnavailable(bool unavailable)
		{
			if (unavailableRoot != null)
			{
				unavailableRoot.SetActive(unavailable);
			}
		}

		public void SetUpgradeUnknown(bool unknown)
		{
			if (unknownRoot != null)
			{
				unknownRoot.SetActive(unknown);
			}
			if (icon != null)
			{
				// The icon is hidden while the upgrade is unknown and also when there is no
				// template; it shows again only if a template is set.
				icon.enabled = !unknown && upgradeTemplate != null;
			}
		}

		public void SetUpgradeTemplate(UpgradeTemplate upgradeTemplate)
		{
			this.upgradeTemplate = upgradeTemplate;
			// A template-only button carries no upgradeData from an earlier call.
			upgradeData = null;
			if (icon != null)
			{
				icon.enabled = upgradeTemplate != null;
				icon.sprite = upgradeTemplate != null ? upgradeTemplate.Icon : null;
			}
			showProgressBar = false;
		}

		/// <summary>
		/// The player's upgrade; showProgress shows how many of its blueprint fragments are found.
		/// </summary>
		public void SetUpgradeData(UpgradeData upgradeData, bool showProgress)
		{
			// This call resets upgradeData and hides the bar, so both are set after it; in the
			// reverse order they would be lost.
			SetUpgradeTemplate(upgradeData != null ? upgradeData.GetTemplate() : null);
			this.upgradeData = upgradeData;
			showProgressBar = showProgress && upgradeData != null;
			if (_progressBar != null && upgradeData != null)
			{
				// The bar keeps its maxValue, which is 1 unless changed. With that default, a
				// progress of 0.25 fills a quarter, and anything above 1 is clamped to full.
				_progressBar.SetValue(upgradeData.FragmentProgress);
			}
		}
	}
}
