/*
 * Shows one item, either a droid or an upgrade, in a comparison panel. It fills a title, up to
 * three action buttons, a cost badge for button 3, a message, a fuse indicator and a list of stat
 * rows. Awake builds the stat rows, the item buttons and the buy button once, and initializes both
 * status panels. Each RefreshData overload then hides and clears the other item kind's widgets,
 * stores the PanelContent, fills the shared header and buttons, and fills the item-specific parts
 * only when data is given. RefreshPocketingContext runs last, because it reads the status panel
 * data that the refresh has just set.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;
using Shell;

namespace Zennolia
{
    public class LoadoutItemsComparePanel : MonoBehaviour
    {
        /// <summary>
        /// Used both as the number of stat rows created in InstantiateAbilities and as the limit
        /// passed to the Fill*StatEntries calls, so the two always match.
        /// </summary>
        public static readonly int kMaxVisibleModifiers = 5;

        [Header("Buttons")]
        public Button closeButton;

        public GameObject button1Root;
        public Button button1;
        public LocalizationController button1LabelLoc;

        public GameObject button2Root;
        public Button button2;
        public LocalizationController button2LabelLoc;

        public GameObject button3Root;
        public Button button3;
        public LocalizationController button3LabelLoc;
        /// <summary>
        /// The cost root, label and image are shown only when PanelContent.costAmount is zero or
        /// more; see ShowButton3Cost.
        /// </summary>
        public GameObject button3CostRoot;
        public TextMeshProUGUI button3CostLabel;
        public Image button3CostImage;
        public RectTransform buyButtonAnchor;

        [Header("Title")]
        public LocalizationController titleDetailLoc;

        public LocalizationController titleLabelLoc;
        public LocalizationController titleTextLoc;

        /// <summary>
        /// Parent of both the droid and upgrade item buttons, and the source rect written into the
        /// pocketing context.
        /// </summary>
        public RectTransform itemButtonAnchor;

        [Header("Status")]
        public DroidStatusPanel droidPanel;
        public UpgradeStatusPanel upgradePanel;

        /// <summary>
        /// Both fuse objects may be left unassigned: SetFuseIndicator skips a null one, and at most
        /// one of them is active at a time.
        /// </summary>
        public UnityEngine.GameObject fuseEnhancing;
        public UnityEngine.GameObject fuseDestroying;

        public GameObject msgRoot;
        public TextMeshProUGUI msgText;

        [Header("Abilities")]
        public UnityEngine.UI.ScrollRect abilitiesScrollRect;
        public UnityEngine.UI.VerticalLayoutGroup abilitiesGroup;
        /// <summary>
        /// InstantiateAbilities appends its rows to this list, so any entries assigned in the
        /// inspector stay ahead of the created ones.
        /// </summary>
        public List<ShipStatEntry> abilities;
        public TextMeshProUGUI abiltiesHeader;

        [Header("Icons")]
        public UnityEngine.Sprite salvageIcon;
        public UnityEngine.Sprite crashCoinIcon;

        public event System.Action<UpgradeButton> onUpgradeButtonPressed;
        public event System.Action<DroidButton> onDroidButtonPressed;

        /// <summary>
        /// Holds the content from the latest RefreshData call; RefreshPocketingContext writes into
        /// its pocketingContext.
        /// </summary>
        protected LoadoutItemsCompareContent.PanelContent panelContent;
        protected DroidButton _droidButton;
        protected UpgradeButton _upgradeButton;
        protected BuyItemButton _buyItemButton;

        /// <summary>
        /// Everything RefreshData touches is created here, so no refresh may run before Awake. All
        /// three buttons start hidden, and each refresh decides which to show. Only the upgrade
        /// button's press is subscribed here; the droid button receives its callback on every droid
        /// refresh.
        /// </summary>
        void Awake()
        {
            InstantiateAbilities();

            _droidButton = DroidButton.Create(itemButtonAnchor, true);
            _droidButton.gameObject.SetActive(false);

            _upgradeButton = UpgradeButton.Create(itemButtonAnchor, true);
            _upgradeButton.gameObject.SetActive(false);
            _upgradeButton.onButtonPressed += OnUpgradeButtonPressed;

            _buyItemButton = BuyItemButton.Create(buyButtonAnchor, true);
            _buyItemButton.gameObject.AddComponent<TutorialTarget>()
                .RegisterTarget(TutorialTargets.LoadoutItemBuyButton);
            _buyItemButton.gameObject.SetActive(false);

            droidPanel.Initialize();
            upgradePanel.Initialize();
        }

        /// <summary>
        /// Each call adds another kMaxVisibleModifiers rows (five) under the layout group, so
        /// calling it again after Awake doubles the rows.
        /// </summary>
        public void InstantiateAbilities()
        {
            for (int i = 0; i < kMaxVisibleModifiers; ++i)
            {
                var ability = ShipStatEntry.Create(abilitiesGroup.transform);
                this.abilities.Add(ability);
            }
        }

        public virtual void Clear()
        {
        }

        /// <summary>
        /// With no subscribers, a press does nothing.
        /// </summary>
        protected void OnUpgradeButtonPressed(UpgradeButton upgradeButton)
        {
            if (onUpgradeButtonPressed != null)
                onUpgradeButtonPressed(upgradeButton);
        }

        protected void OnDroidButtonPressed(DroidButton droidButton)
        {
            if (onDroidButtonPressed != null)
                onDroidButtonPressed(droidButton);
        }

        /// <summary>
        /// The upgrade widgets are hidden and cleared first, so upgradePanel.hasUpgradeData is
        /// false when RefreshPocketingContext runs and the droid icon becomes the pocketing sprite.
        /// A null droidData hides the whole panel, but the shared labels below are still written.
        /// </summary>
        public virtual void RefreshData(LoadoutItemsCompareContent.PanelContent panelContent, DroidData droidData, bool showCloseButton)
        {
            upgradePanel.gameObject.SetActive(false);
            upgradePanel.ClearData();
            _upgradeButton.gameObject.SetActive(false);

            droidPanel.gameObject.SetActive(true);
            droidPanel.ClearData();
            _droidButton.gameObject.SetActive(true);

            _buyItemButton.gameObject.SetActive(false);

            this.panelContent = panelContent;

            ShowCloseButton(showCloseButton);
            // The panel is visible only when there is a droid; the rest of the method still runs
            // on the inactive hierarchy.
            gameObject.SetActive(droidData != null);

            SetFuseIndicator(panelContent.fuseIndicator);

            // Each button root appears only for a non-null, non-empty label key, but the key is
            // assigned either way.
            button1Root.SetActive(!string.IsNullOrEmpty(panelContent.button1LabelKey));
            button1LabelLoc.keyCache = panelContent.button1LabelKey;

            button2Root.SetActive(!string.IsNullOrEmpty(panelContent.button2LabelKey));
            button2LabelLoc.keyCache = panelContent.button2LabelKey;

            button3Root.SetActive(!string.IsNullOrEmpty(panelContent.button3LabelKey));
            button3LabelLoc.keyCache = panelContent.button3LabelKey;

            titleLabelLoc.keyCache = LocalizationKey.Label_Droid;

            msgRoot.SetActive(!string.IsNullOrEmpty(panelContent.msgStr));
            msgText.text = panelContent.msgStr;

            ShowButton3Cost(panelContent);

            // Only the droid overload sets timer visibility; the upgrade overload leaves the timer
            // as the last droid refresh set it, inside the hidden droid panel.
            ShowTimer(panelContent.useTimer);

            if (droidData != null)
            {
                var droidTemplate = droidData.GetTemplate();
                titleDetailLoc.keyCache = droidTemplate.RarityKey;
                titleTextLoc.keyCache = droidTemplate.Name;

                _droidButton.RefreshData(
                    droidData,
                    true,
                    false,
                    DroidButton.BgColor.Collection,
                    DroidButton.BgIcon.Collection,
                    DroidButton.BadgeIcon.none,
                    DroidButton.BadgeIcon.none,
                    OnDroidButtonPressed
                );

                droidPanel.SetDroidData(droidData, panelContent.droidStatus);
                ShipStatEntry.FillDroidStatEntries(abilities, droidData, kMaxVisibleModifiers);
                // Bottom-left position; ResetScrollRect at the end of this method then moves the
                // view to the top.
                abilitiesScrollRect.normalizedPosition = new Vector2(0f, 0f);
            }

            // The header is set even when droidData is null.
            abiltiesHeader.text = Singleton<LanguageManager>.Instance.GetTextValue(LocalizationKey.Label_DroidPerks);

            RefreshPocketingContext();

            ResetScrollRect();
        }

        /// <summary>
        /// Mirrors the droid overload with the roles reversed. The buy button is shown only when
        /// purchasableItem is set. The title detail is raw text, the tier number formatted into the
        /// localized tier format string, rather than a localization key.
        /// </summary>
        public virtual void RefreshData(LoadoutItemsCompareContent.PanelContent panelContent, UpgradeData upgradeData, bool showCloseButton)
        {
            upgradePanel.gameObject.SetActive(true);
            upgradePanel.ClearData();
            _upgradeButton.gameObject.SetActive(true);

            droidPanel.gameObject.SetActive(false);
            droidPanel.ClearData();
            _droidButton.gameObject.SetActive(false);

            // Visibility is decided here from purchasableItem, and the button is filled further
            // down only under the same condition.
            _buyItemButton.gameObject.SetActive(panelContent.purchasableItem != null);

            this.panelContent = panelContent;

            ShowCloseButton(showCloseButton);
            gameObject.SetActive(upgradeData != null);

            SetFuseIndicator(panelContent.fuseIndicator);

            button1Root.SetActive(!string.IsNullOrEmpty(panelContent.button1LabelKey));
            button1LabelLoc.keyCache = panelContent.button1LabelKey;

            button2Root.SetActive(!string.IsNullOrEmpty(panelContent.button2LabelKey));
            button2LabelLoc.keyCache = panelContent.button2LabelKey;

            button3Root.SetActive(!string.IsNullOrEmpty(panelContent.button3LabelKey));
            button3LabelLoc.keyCache = panelContent.button3LabelKey;

            titleLabelLoc.keyCache = LocalizationKey.Label_Upgrade;

            msgRoot.SetActive(!string.IsNullOrEmpty(panelContent.msgStr));
            msgText.text = panelContent.msgStr;

            ShowButton3Cost(panelContent);

            if (upgradeData != null)
            {
                var upgradeTemplate = upgradeData.GetTemplate();
                titleDetailLoc.rawText = string.Format(Singleton<LanguageManager>.Instance.GetTextValue(LocalizationKey.Label_TierFormat), upgradeTemplate.Tier);
                titleTextLoc.keyCache = upgradeTemplate.Name;

                _upgradeButton.SetUpgradeData(upgradeData, false);
                _upgradeButton.showProgressBar = false;

                upgradePanel.SetUpgradeData(upgradeData, upgradeTemplate, panelContent.upgradeStatus);
                ShipStatEntry.FillUpgradeStatEntries(abilities, upgradeTemplate, kMaxVisibleModifiers);
                abilitiesScrollRect.normalizedPosition = new Vector2(0f, 0f);
            }

            if (panelContent.purchasableItem != null)
            {
                // Refreshes the buy button in Buy mode, passing it the item and the purchase
                // callback from the content.
                _buyItemButton.RefreshData(BuyItemButton.Mode.Buy, panelContent.purchasableItem, panelContent.onItemPurchased);
            }

            abiltiesHeader.text = Singleton<LanguageManager>.Instance.GetTextValue(LocalizationKey.Label_Abilities);

            RefreshPocketingContext();

            ResetScrollRect();
        }

        /// <summary>
        /// Shows button 3's cost for the droid and the upgrade panels alike.
        /// </summary>
        void ShowButton3Cost(LoadoutItemsCompareContent.PanelContent panelContent)
        {
            // A costAmount of -1 or less hides the badge, and 0 shows "0". Amounts are grouped by
            // the current culture, so 12345 shows as "12,345" under an English culture. A costType
            // that matches neither case keeps the sprite from the previous refresh.
            if (panelContent.costAmount > -1)
            {
                button3CostRoot.SetActive(true);
                button3CostLabel.text = panelContent.costAmount.ToString("N0");

                switch (panelContent.costType)
                {
                    case PlayerDataConstants.ResourceTemplateId.FreeCrashCoin:
                    case PlayerDataConstants.ResourceTemplateId.PaidCrashCoin:
                        button3CostImage.sprite = crashCoinIcon;
                        break;
                    case PlayerDataConstants.ResourceTemplateId.FreeSalvage:
                    case PlayerDataConstants.ResourceTemplateId.PaidSalvage:
                        button3CostImage.sprite = salvageIcon;
                        break;
                }
            }
            else
            {
                button3CostRoot.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Vector2.up, (0,1), scrolls to the top. It runs at the end of each refresh and, from the
        /// view, every frame while the view is animating in.
        /// </summary>
        public void ResetScrollRect()
        {
            abilitiesScrollRect.normalizedPosition = UnityEngine.Vector2.up;
        }

        /// <summary>
        /// Does nothing until some content has been stored. The sprite comes from whichever status
        /// panel holds data, with the upgrade panel checked last. If neither holds data, the
        /// previous sprite stays. After a refresh, only one panel holds data because the other has
        /// been cleared.
        /// </summary>
        public virtual void RefreshPocketingContext()
        {
            if (panelContent != null)
            {
                panelContent.pocketingContext.sourceRect = itemButtonAnchor;

                if (droidPanel.hasDroidData)
                {
                    panelContent.pocketingContext.sprite = droidPanel.droidData.GetTemplate().Icon;
                }

                if (upgradePanel.hasUpgradeData)
                {
                    panelContent.pocketingContext.sprite = upgradePanel.upgradeData.GetTemplate().Icon;
                }
            }
        }

        /// <summary>
        /// Affects only the droid panel's countdown timer, and is skipped when no timer is
        /// assigned.
        /// </summary>
        public void ShowTimer(bool showTimer)
        {
            if (droidPanel.countdownTimer != null)
            {
                droidPanel.countdownTimer.gameObject.SetActive(showTimer);
            }
        }

        /// <summary>
        /// Like ShowTimer, this writes only to the droid panel's timer and does nothing when it is
        /// unassigned.
        /// </summary>
        public void SetTimerText(TimeSpan timeRemaining)
        {
            if (droidPanel.countdownTimer != null)
            {
                droidPanel.countdownTimer.SetRemainingTime(timeRemaining);
            }
        }

        public virtual void ShowCloseButton(bool show)
        {
            if (closeButton != null)
            {
                closeButton.gameObject.SetActive(show);
            }
        }

        /// <summary>
        /// Enhance shows only fuseEnhancing and Destroy shows only fuseDestroying; any other value
        /// hides both.
        /// </summary>
        public virtual void SetFuseIndicator(FuseIndicator fuseIndicator)
        {
            if (fuseEnhancing != null)
            {
                fuseEnhancing.SetActive(fuseIndicator == FuseIndicator.Enhance);
            }

            if (fuseDestroying != null)
            {
                fuseDestroying.SetActive(fuseIndicator == FuseIndicator.Destroy);
            }
        }

        /// <summary>
        /// These return the instances created in Awake, so they are null before Awake has run.
        /// </summary>
        public DroidButton GetDroidButton()
        {
            return _droidButton;
        }

        public UpgradeButton GetUpgradeButton()
        {
            return _upgradeButton;
        }

        public BuyItemButton GetBuyButton()
        {
            return _buyItemButton;
        }
    }
}
