/*
 * Shows one droid's status card: its class icon and text, its ship button, its upgrade button, its
 * XP bar and its status label. Initialize must run first, because it creates the XP bar, ship
 * button, upgrade button and timer under their anchors, and the Set methods use them.
 * SetDroidTemplate shows only what the template defines and hides XP and status. SetDroidData
 * calls it and then fills in status, XP and upgrade from the droid's own data. Pressing the ship
 * button or the upgrade button opens a details popup through the root dispatcher.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Shell;

namespace Zennolia {
    public class DroidStatusPanel : MonoBehaviour {
        [Header("UI Elements")]
        public RectTransform xpBarAnchor;
        public RectTransform enemyButtonAnchor;
        public RectTransform upgradeButtonAnchor;
        public TextMeshProUGUI levelSubText;
        public Image classImage;
        public LocalizationController classText;
        public LocalizationController statusText;
        public Image statusImage;
        public Image hasNoShipImage;
		public RectTransform timerAnchor;

		/// <summary>
		/// Initialize creates this only if nothing has been assigned yet.
		/// </summary>
		[NonSerialized]
		public CountdownTimer countdownTimer;

        [Header("Icons")]
        public Sprite equippedStatusIcon;
        public Sprite equippedOtherStatusIcon;
        public Sprite repairingStatusIcon;
        public Sprite analyzingStatusIcon;

        [NonSerialized]
        public SlicedProgressBar xpBar;
        [NonSerialized]
        public EnemyUnitButton enemyButton;
        [NonSerialized]
        public UpgradeButton upgradeButton;

		/// <summary>
		/// ClearData sets this to null, while droidTemplate keeps the last template that was set.
		/// </summary>
		public DroidData droidData { get; protected set; }
		public DroidTemplate droidTemplate { get; protected set; }

        public bool hasDroidData {
            get { return droidData != null; }
        }


        public void Initialize() {
            xpBar = SlicedProgressBar.CreateMini(xpBarAnchor, true);
            // Moved first among the anchor's children, so it draws behind its siblings.
            xpBar.transform.SetAsFirstSibling();
            xpBar.SetStyle(ProgressBarStyle.DroidXp);

            enemyButton = EnemyUnitButton.Create(enemyButtonAnchor, true);
            enemyButton.onButtonPressed += OnEnemyButtonPressed;
            var enemyButtonTutorialTarget = enemyButton.gameObject.AddComponent<TutorialTarget>();
            // Makes the ship button a tutorial target.
            enemyButtonTutorialTarget.RegisterTarget(TutorialTargets.DroidShipButton);

            upgradeButton = UpgradeButton.Create(upgradeButtonAnchor, true);
            upgradeButton.onButtonPressed += OnUpgradeButtonPressed;

            if (countdownTimer == null)
            {
                countdownTimer = CountdownTimer.Create(timerAnchor, false);
            }
        }

        public void ClearData() {
            // Only clears droidData. SetDroidData does nothing more when the data is null, so the
            // widgets keep what they last showed.
            SetDroidData(null, DroidStatus.None);
        }

        public void SetDroidTemplate(DroidTemplate droidTemplate) {
            this.droidTemplate = droidTemplate;
            classImage.sprite = ZennoliaController.GetDroidClassIcon(droidTemplate.Class);
            classText.keyCache = droidTemplate.ClassKey;

            // An empty DroidBehavior means there is no ship. Then the ship button is hidden and
            // the no-ship image is shown in its place.
            UnitTemplate droidShip = string.IsNullOrEmpty(droidTemplate.DroidBehavior) ? null : 
                ServicesManager.gameDataService.GetUnitTemplate(droidTemplate.DroidBehavior);
            enemyButton.SetEnemyUnit(droidShip);
            enemyButton.gameObject.SetActive(droidShip != null);
            hasNoShipImage.gameObject.SetActive(droidShip == null);

            // A template alone has no level or status, so these stay hidden until SetDroidData
            // turns them on.
            xpBarAnchor.gameObject.SetActive(false);
            statusText.gameObject.SetActive(false);
            statusImage.gameObject.SetActive(false);

            // A template with an upgrade pool shows its upgrade as unknown. With no pool, the
            // upgrade is shown as unavailable.
            if (droidTemplate.UpgradePoolSize > 0) {
                upgradeButton.SetUpgradeUnavailable(false);
                upgradeButton.SetUpgradeUnknown(true);
            } else {
                upgradeButton.SetUpgradeUnavailable(true);
                upgradeButton.SetUpgradeUnknown(false);
            }
        }

        public void SetDroidData(DroidData droidData, DroidStatus droidStatus) {
            this.droidData = droidData;
            
            if (hasDroidData) {
                // The template widgets are reset first. The code below then turns the XP bar on
                // and replaces the template's upgrade state.
                SetDroidTemplate(droidData.GetTemplate());

                // None hides the status, and Ready shows only the text. The other states show both
                // text and icon; Equipped and EquippedOther share a label but differ in icon. A
                // value not listed here leaves the status hidden, as SetDroidTemplate left it.
                switch (droidStatus) {
                    case DroidStatus.None: {
                        statusText.gameObject.SetActive(false);
                        statusImage.gameObject.SetActive(false);
                        break;
                    }
                    case DroidStatus.Ready: {
                        statusText.gameObject.SetActive(true);
                        statusImage.gameObject.SetActive(false);
                        statusText.keyCache = LocalizationKey.Label_Ready;
                        break;
                    }
                    case DroidStatus.Equipped: {
                        statusText.gameObject.SetActive(true);
                        statusImage.gameObject.SetActive(true);
                        statusText.keyCache = LocalizationKey.Label_Equipped;
                        statusImage.sprite = equippedStatusIcon;
                        break;
                    }
                    case DroidStatus.EquippedOther: {
                        statusText.gameObject.SetActive(true);
                        statusImage.gameObject.SetActive(true);
                        statusText.keyCache = LocalizationKey.Label_Equipped;
                        statusImage.sprite = equippedOtherStatusIcon;
                        break;
                    }
                    case DroidStatus.Repairing: {
                        statusText.gameObject.SetActive(true);
                        statusImage.gameObject.SetActive(true);
                        statusText.keyCache = LocalizationKey.Label_Repairing;
                        statusImage.sprite = repairingStatusIcon;
                        break;
                    }
                    case DroidStatus.Analyzing: {
                        statusText.gameObject.SetActive(true);
                        statusImage.gameObject.SetActive(true);
                        statusText.keyCache = LocalizationKey.Label_LabDroid;
                        statusImage.sprite = analyzingStatusIcon;
                        break;
                    }
                    default: {
                        break;
                    }
                }

                xpBarAnchor.gameObject.SetActive(true);
                long currentLevelBaseXp = ServicesManager.gameDataService.GetExpForDroidLevel(droidTemplate.Rarity, droidData.Level);
                // The bar works in the range 0 to 1, and the game data service gives the progress
                // within the level.
                xpBar.SetMaxValue(1f);
                xpBar.SetValue(ServicesManager.gameDataService.GetDroidLevelProgress(droidData));
                // The current level's base XP is subtracted so that both numbers count within the
                // level. With Xp 150, a base of 100 and the next level at 300, the text reads 50 /
                // 200.
                var levelText = string.Format("{0} / {1}", droidData.Xp - currentLevelBaseXp, droidData.XpToNextLevel - currentLevelBaseXp);
                // An XpToNextLevel below 1 replaces the numbers with MAX.
                if (droidData.XpToNextLevel < 1)
                    levelText = string.Format("MAX");
                levelSubText.text = levelText;

                // A droid with no UpgradeId shows the upgrade as unavailable; otherwise it shows
                // its upgrade template as known.
                UpgradeTemplate upgradeTemplate = string.IsNullOrEmpty(droidData.UpgradeId) ? null :
                    ServicesManager.gameDataService.GetUpgradeTemplate(droidData.UpgradeId);
                upgradeButton.SetUpgradeTemplate(upgradeTemplate);
                upgradeButton.SetUpgradeUnavailable(upgradeTemplate == null);
                upgradeButton.SetUpgradeUnknown(false);
            }
        }

        protected void OnEnemyButtonPressed(EnemyUnitButton enemyButton) {
            // Does nothing when the button has no unit.
            if (enemyButton.unitTemplate == null) {
                return;
            }

            var modifiers = new List<EntityStatModifier>();
            var classData = ServicesManager.gameDataService.GetDroidClassData(droidTemplate.Class);
            // With no droid data the class modifiers are taken at level 1.
            long dataLevel = (droidData != null ? droidData.Level : 1);
            if (classData != null) {
                // Adds one modifier per entry of the class data, evaluated at the droid's level,
                // for the details popup.
                foreach (var modLevel in classData.Modifiers) {
                    var modifier = modLevel.GetModifierAtLevel(dataLevel);
                    modifiers.Add(modifier);
                }
            }
            
            ServicesManager.rootDispatcher.Dispatch(ShellEvent.SoundEvent, SoundEvent.PopupOpen);
            ServicesManager.rootDispatcher.Dispatch(PopupType.EnemyUnitDetails,
                new EnemyUnitDetailsContent(enemyButton.unitTemplate, modifiers, 
                    showDroidModifier: true, droidClass: droidTemplate.Class));
        }

        protected void OnUpgradeButtonPressed(UpgradeButton upgradeButton) {
            // Does nothing when no upgrade template is set.
            if (upgradeButton.upgradeTemplate == null) {
                return;
            }

            ServicesManager.rootDispatcher.Dispatch(ShellEvent.SoundEvent, SoundEvent.PopupOpen);
            ServicesManager.rootDispatcher.Dispatch(PopupType.UpgradeDetails,
                new UpgradeDetailsContent(upgradeButton.upgradeTemplate));
        }
    }
}
