/*
 * One row in the feats list. It shows the current tier's title, reward and progress, or a
 * completed state once the last tier is done. A claim button invokes the callback passed to
 * RefreshData.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Shell;

namespace Zennolia {
    public class FeatEntry : MonoBehaviour {
        #region Inspector

        public LocalizationController titleText;
        public LocalizationController descText;
        public Image rewardIcon;
        public TextMeshProUGUI rewardAmount;
        public RectTransform progressBarAnchor;
        public Image[] pips;
        public Button claimButton;
        public GameObject rewardPanel;
        public GameObject completedPanel;
        public Sprite emptyStarSprite;
        public Sprite fullStarSprite;

        #endregion

        protected SlicedProgressBar _progressBar;
        protected Action<AchievementTemplate> _cbOnClaimButton;
        protected AchievementTemplate _featTemplate;

        private void Awake()
        {
            _progressBar = SlicedProgressBar.Create(progressBarAnchor);
            _progressBar.SetStyle(ProgressBarStyle.Upgrade);

            claimButton.onClick.AddListener(OnClaimButton);
        }

        public void RefreshData(AchievementTemplate featTemplate, long playerQuantity, Action<AchievementTemplate> cbOnClaimButton = null)
        {
            // Reward[0] is read below, so at least one reward is required.
            Debug.Assert(featTemplate.Reward.Length > 0);

            _featTemplate = featTemplate;

            var rewardData = featTemplate.Reward[0];
            float goalQuantity = featTemplate.Quantity;

            rewardPanel.SetActive(true);
            completedPanel.SetActive(false);

            titleText.keyCache = featTemplate.Title;
            descText.keyCache = featTemplate.Description;
            rewardAmount.text = rewardData.Amount.ToString();
            rewardIcon.sprite = ZennoliaController.GetCommonIcon(rewardData.Item);

            _progressBar.SetMaxValue(goalQuantity);
            // Progress is capped at the goal: a goal of 10 with 14 done shows 10.
            _progressBar.SetValue(Mathf.Min(goalQuantity, playerQuantity));

            for (int i = 0; i < pips.Length; i++)
            {
                // Pip i is full when Order exceeds i + 1, so Order 3 fills pips 0 and 1.
                pips[i].sprite = (featTemplate.Order > (i + 1)) ? fullStarSprite : emptyStarSprite;
            }

            _cbOnClaimButton = cbOnClaimButton;
            // Claimable only once the goal is reached and a callback was given.
            claimButton.interactable = playerQuantity >= featTemplate.Quantity && _cbOnClaimButton != null;
        }

        public void SetCompleted(AchievementTemplate lastAchievement)
        {
            rewardPanel.SetActive(false);
            completedPanel.SetActive(true);

            titleText.keyCache = lastAchievement.Title;
            descText.keyCache = lastAchievement.Description;
            rewardAmount.text = string.Empty;
            // With no callback, a click on the claim button does nothing.
            _cbOnClaimButton = null;
            _progressBar.SetMaxValue(lastAchievement.Quantity);
            _progressBar.SetValue(lastAchievement.Quantity);
            for (int i = 0; i < pips.Length; i++) {
                pips[i].sprite = fullStarSprite;
            }
        }

        protected void OnClaimButton()
        {
            if (_cbOnClaimButton != null)
            {
                // Disabled before the callback so repeated clicks cannot claim twice; the next
                // RefreshData sets it again.
                claimButton.interactable = false;
                _cbOnClaimButton.Invoke(_featTemplate);
            }
        }
    }
}
