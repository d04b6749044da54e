using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Zennolia
{
	/// <summary>
	/// A progress bar whose sliced fill stretches from the left edge to value/maxValue of its
	/// width. The full and the mini bar are prefabs in Resources.
	/// </summary>
	public class SlicedProgressBar : MonoBehaviour
	{
		public const string kPrefabPath = "UI/SlicedProgressBar";
		public const string kMiniPrefabPath = "UI/SlicedProgressBarMini";

		public RectTransform fill;
		public Image fillImage;
		public TextMeshProUGUI valueText;
		/// <summary>
		/// Fill colour per ProgressBarStyle, indexed by the style.
		/// </summary>
		public Color[] styleColors = new Color[0];

		public float value { get; protected set; }
		public float maxValue { get; protected set; } = 1f;
		public ProgressBarStyle style { get; protected set; }

		public static SlicedProgressBar Create(RectTransform atAnchor, bool stretchToFit = false)
		{
			return Create(kPrefabPath, atAnchor, stretchToFit);
		}

		public static SlicedProgressBar CreateMini(RectTransform atAnchor, bool stretchToFit = false)
		{
			return Create(kMiniPrefabPath, atAnchor, stretchToFit);
		}

		protected static SlicedProgressBar Create(string prefabPath, RectTransform atAnchor, bool stretchToFit)
		{
			SlicedProgressBar bar = null;
			var prefab = Resources.Load<SlicedProgressBar>(prefabPath);
			if (prefab != null)
			{
				GameObject go = Instantiate(prefab.gameObject);
				go.SetActive(true);
				go.transform.SetParent(atAnchor, false);
				bar = go.GetComponent<SlicedProgressBar>();
				RectTransform rt = go.GetComponent<RectTransform>();
				if (stretchToFit && rt != null)
				{
					rt.anchorMin = Vector2.zero;
					rt.anchorMax = Vector2.one;
					rt.sizeDelta = Vector2.zero;
				}
			}
			return bar;
		}

		public void SetStyle(ProgressBarStyle style)
		{
			this.style = style;
			if (fillImage != null && (int)style < styleColors.Length)
			{
				fillImage.color = styleColors[(int)style];
			}
		}

		public void SetValue(float value)
		{
			this.value = value;
			Refresh();
		}

		public void SetMaxValue(float maxValue)
		{
			this.maxValue = maxValue;
			Refresh();
		}

		/// <summary>
		/// Fills the bar, as at the last level.
		/// </summary>
		public void SetMaxBar()
		{
			value = maxValue;
			Refresh();
		}

		protected void Refresh()
		{
			float fraction = maxValue > 0f ? Mathf.Clamp01(value / maxValue) : 0f;
			if (fill != null)
			{
				fill.anchorMin = Vector2.zero;
				fill.anchorMax = new Vector2(fraction, 1f);
			}
			if (valueText != null)
			{
				valueText.text = string.Format("{0} / {1}", (int)value, (int)maxValue);
			}
		}
	}
}
