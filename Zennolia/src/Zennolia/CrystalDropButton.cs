/*
 * Shows one upgrade slot in three looks: cleared, locked with an unknown overlay, or bound to
 * upgrade data. When bound, it shows the upgrade icon and either a fragment progress bar or a
 * completed overlay. Awake builds a mini progress bar under its anchor, wires the click and starts
 * cleared. Clicks raise onButtonPressed with the bound upgrade only while data is set, so locked
 * and cleared slots report nothing.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Shell;

namespace Zennolia
{
    public class CrystalDropButton : MonoBehaviour
    {
        [Header("UI")]
        public Image upgradeIcon;
        public Image upgradeOverlay;
        public Button button;
        public RectTransform progressBarAnchor;
        public GameObject iconGlow;

        [Header("Icons")]
        public Sprite upgradeUnknownSprite;
        public Sprite upgradeCompletedSprite;

        [NonSerialized] public SlicedProgressBar progressBar;

        protected UpgradeData _upgradeData = null;
        protected UpgradeTemplate _ugpradeTemplate = null;

        public event Action<UpgradeData> onButtonPressed;


        void Awake()
        {
            // Created in Awake, so SetUpgradeData and the other setters rely on Awake having run
            // first.
            progressBar = SlicedProgressBar.CreateMini(progressBarAnchor, true);
            progressBar.SetStyle(ProgressBarStyle.Upgrade);

            button.onClick.AddListener(OnButtonPressed);

            Clear();
        }

        protected void OnButtonPressed()
        {
            if (onButtonPressed != null && _upgradeData != null)
            {
                onButtonPressed(_upgradeData);
            }
        }

        public void SetUpgradeData(UpgradeData upgradeData,
            bool enableGlow = false)
        {
            _upgradeData = upgradeData;
            // All three are switched on first, then narrowed by completion. An incomplete upgrade
            // keeps the bar and hides the overlay; a completed one hides the bar and shows the
            // overlay with the completed sprite.
            progressBar.gameObject.SetActive(true);
            upgradeOverlay.gameObject.SetActive(true);
            upgradeIcon.gameObject.SetActive(true);
            upgradeIcon.sprite = _upgradeData.GetTemplate().Icon;
            progressBar.SetValue(_upgradeData.FragmentProgress);
            progressBar.gameObject.SetActive(!_upgradeData.Completed);
            upgradeOverlay.gameObject.SetActive(_upgradeData.Completed);
            upgradeOverlay.sprite = _upgradeData.Completed
                ? upgradeCompletedSprite : null;
            iconGlow.SetActive(enableGlow);
        }

        public void SetLocked(bool enableGlow = false)
        {
            // Dropping the data makes clicks do nothing while locked.
            _upgradeData = null;
            upgradeIcon.gameObject.SetActive(false);
            progressBar.gameObject.SetActive(false);
            upgradeOverlay.gameObject.SetActive(true);
            upgradeOverlay.sprite = upgradeUnknownSprite;
            iconGlow.SetActive(enableGlow);
        }

        public void Clear()
        {
            _upgradeData = null;
            upgradeIcon.gameObject.SetActive(false);
            progressBar.gameObject.SetActive(false);
            upgradeOverlay.gameObject.SetActive(false);
            iconGlow.SetActive(false);
        }

        public bool HasUpgradeData()
        {
            return (_upgradeData != null);
        }
    } // class
}
