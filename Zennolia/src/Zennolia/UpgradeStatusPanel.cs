/*
 * Shows an upgrade's category, type, ownership status and fragment progress. Initialize must run
 * before any call that passes data, because it creates the progress bar used in that case.
 * ClearData goes through SetUpgradeData with nulls, which hides both the status and the progress
 * parts. The status part depends only on the template and the status value; the progress part
 * depends on the stored data.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Shell;

namespace Zennolia
{
    public class UpgradeStatusPanel : MonoBehaviour
    {
        [Header("UI Elements")]
        public RectTransform progressRoot;

        public RectTransform progressBarAnchor;
        public TextMeshProUGUI progressText;

        public TextMeshProUGUI categoryText;
        public TextMeshProUGUI typeText;
        public LocalizationController statusTextLoc;
        public Image statusImage;

        [Header("Icons")]
        public Sprite incompleteStatusIcon;

        public Sprite purchasableStatusIcon;
        public Sprite ownedStatusIcon;
        public Sprite equippedStatusIcon;

        /// <summary>
        /// Not serialized; Initialize creates it under progressBarAnchor in the Upgrade style.
        /// </summary>
        [NonSerialized]
        public SlicedProgressBar progressBar;

        public Shell.UpgradeData upgradeData { get; protected set; }

        public bool hasUpgradeData
        {
            get { return upgradeData != null; }
        }

        public void Initialize()
        {
            progressBar = SlicedProgressBar.CreateMini(progressBarAnchor);
            progressBar.SetStyle(ProgressBarStyle.Upgrade);
        }

        public void ClearData()
        {
            SetUpgradeData(null, null, Shell.UpgradeStatus.None);
        }

        /// <summary>
        /// The status widgets are driven by upgradeTemplate, while progress visibility is driven by
        /// upgradeData. The progress text reads both, so data is expected to arrive with its
        /// template. The category and type labels may be left unassigned.
        /// </summary>
        public void SetUpgradeData(Shell.UpgradeData upgradeData, Shell.UpgradeTemplate upgradeTemplate, Shell.UpgradeStatus upgradeStatus)
        {
            this.upgradeData = upgradeData;

            // Status

            if (upgradeTemplate != null)
            {
                if (categoryText != null)
                {
                    categoryText.text = LocalizationController.LocalizeString(upgradeTemplate.CategoryKey);
                }

                if (typeText != null)
                {
                    typeText.text = LocalizationController.LocalizeString(upgradeTemplate.TypeKey);
                }

                // Completed uses the purchasable icon, and Owned shows its label without an icon.
                // A status not listed here leaves both widgets as they were.
                switch (upgradeStatus)
                {
                    case UpgradeStatus.None:
                        statusTextLoc.gameObject.SetActive(false);
                        statusImage.gameObject.SetActive(false);
                        break;

                    case UpgradeStatus.Uncompleted:

                        statusTextLoc.gameObject.SetActive(true);
                        statusImage.gameObject.SetActive(true);
                        statusTextLoc.keyCache = LocalizationKey.Label_Incomplete;
                        statusImage.sprite = incompleteStatusIcon;
                        break;

                    case UpgradeStatus.Completed:

                        statusTextLoc.gameObject.SetActive(true);
                        statusImage.gameObject.SetActive(true);
                        statusTextLoc.keyCache = LocalizationKey.Label_Completed;
                        statusImage.sprite = purchasableStatusIcon;
                        break;

                    case UpgradeStatus.Owned:

                        statusTextLoc.gameObject.SetActive(true);
                        statusImage.gameObject.SetActive(false);
                        statusTextLoc.keyCache = LocalizationKey.Label_Owned;
                        break;

                    case UpgradeStatus.Equipped:

                        statusTextLoc.gameObject.SetActive(true);
                        statusImage.gameObject.SetActive(true);
                        statusTextLoc.keyCache = LocalizationKey.Label_Equipped;
                        statusImage.sprite = equippedStatusIcon;
                        break;
                }
            }
            else
            {
                statusTextLoc.gameObject.SetActive(false);
                statusImage.gameObject.SetActive(false);
            }

            // Progress

            if (hasUpgradeData)
            {
                progressRoot.gameObject.SetActive(true);

                // With a maximum of 1, the bar treats FragmentProgress as a fraction between 0 and
                // 1.
                progressBar.SetMaxValue(1f);
                progressBar.SetValue(upgradeData.FragmentProgress);

                if (progressText != null)
                {
                    // Shows the owned fragments against the template's requirement, for example "3
                    // / 10".
                    progressText.text = string.Format("{0} / {1}", upgradeData.Fragments, upgradeTemplate.Fragments);
                }
            }
            else
            {
                progressRoot.gameObject.SetActive(false);
            }
        }
    }
}
