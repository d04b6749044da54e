/*
 * Builds a quest row from a Resources prefab and fills it from a quest's data and template: its
 * text, a progress count, a progress bar and, when asked, one reward. The bar is created on the
 * first refresh and reused by later ones.
 */
using Shell;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Zennolia
{
	/// <summary>
	/// One quest: its description, its progress toward the quantity, and optionally its first
	/// reward.
	/// </summary>
	public class QuestEntry : MonoBehaviour
	{
		public const string kPrefabPath = "UI/QuestEntry";

		public TextMeshProUGUI descriptionText;
		public TextMeshProUGUI progressText;
		public RectTransform progressBarAnchor;
		public GameObject rewardRoot;
		public RewardItem rewardItem;

		protected SlicedProgressBar _progressBar;

		public static QuestEntry Create(Transform atAnchor, bool stretchToFit = false)
		{
			QuestEntry entry = null;
			var prefab = Resources.Load<QuestEntry>(kPrefabPath);
			if (prefab != null)
			{
				GameObject go = Instantiate(prefab.gameObject);
				go.SetActive(true);
				go.transform.SetParent(atAnchor, false);
				entry = go.GetComponent<QuestEntry>();
				RectTransform rt = go.GetComponent<RectTransform>();
				if (stretchToFit && rt != null)
				{
					rt.anchorMin = Vector2.zero;
					rt.anchorMax = Vector2.one;
					rt.sizeDelta = Vector2.zero;
				}
			}
			return entry;
		}

		/// <summary>
		/// Progress is capped at the quantity, so 25 of 20 shows "20 / 20".
		/// </summary>
		public void RefreshData(QuestData questData, QuestTemplate questTemplate, bool showReward)
		{
			// For 7 done of 20 this is 7, which gives "7 / 20" and a bar at 7 of a maximum of 20.
			long quantity = System.Math.Min(questData.Quantity, questTemplate.Quantity);
			if (descriptionText != null)
			{
				descriptionText.text = questTemplate.Description;
			}
			if (progressText != null)
			{
				progressText.text = string.Format("{0} / {1}", quantity, questTemplate.Quantity);
			}
			// Only one bar is built per entry, and it is stretched over its anchor.
			if (_progressBar == null && progressBarAnchor != null)
			{
				_progressBar = SlicedProgressBar.Create(progressBarAnchor, true);
			}
			if (_progressBar != null)
			{
				_progressBar.SetMaxValue(questTemplate.Quantity);
				_progressBar.SetValue(quantity);
			}
			if (rewardRoot != null)
			{
				// The reward place is hidden when rewards aren't wanted or the template has none.
				// Only the first reward is shown, and when there is none the reward item keeps
				// whatever it held before, hidden.
				rewardRoot.SetActive(showReward && questTemplate.Reward.Length > 0);
			}
			if (showReward && rewardItem != null && questTemplate.Reward.Length > 0)
			{
				rewardItem.Set(questTemplate.Reward[0]);
			}
		}
	}
}
