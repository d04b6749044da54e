/*
 * Shows the status and single action for a crystal's analysis: Analyze while pending, Expedite
 * with a cost while in progress, and Claim once completed. RefreshData binds the crystal and sets
 * visibility and labels for its current state. Update then polls the crystal each frame to drive
 * the countdown timer, the expedite cost color and the switch into the completed look. The action
 * button passes the crystal to onButtonPressed and disables itself until the delegate is
 * reassigned or RefreshData re-enables it. lastState, written by both methods, lets Update detect
 * state changes between frames.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Shell;

namespace Zennolia
{
    public class CrystalStatusPanel : MonoBehaviour
    {
        public static CrystalStatusPanel prefab
        {
            get { return ZennoliaController.crystalStatusPanelPrefab; }
        }

        /// <summary>
        /// CrystalData associated with this status panel.
        /// </summary>
        protected CrystalData crystalData;

        /// <summary>
        /// The state seen at the last RefreshData or Update, compared against the crystal's live
        /// state to spot transitions.
        /// </summary>
        protected CrystalData.State lastState;

        /// <summary>
        /// Used to show a timer run-down of the amount of time remaining.
        /// Animated if the next state is not calculated.
        /// </summary>
        public RectTransform timerAnchor;

        /// <summary>
        /// Main action button works for all three states. It will trigger 
        /// appraisal, expedition, or claim, all depending on the MenuData's state (by proxy, CrystalData)
        /// </summary>
        public Button actionButton;
        public LocalizationController actionButtonLabel;
        public LocalizationController statusLabel;
        public LocalizationController analysisDisabledLabel;
        public TextMeshProUGUI actionAmountLabel;

        protected Action<CrystalData> _onButtonPressed;

        private CountdownTimer _countdownTimer;

        /// <summary>
        /// Cost of expedition if ready for expedition.
        /// </summary>
        public int expediteCost {  get { return ServicesManager.gameDataService.GetCrystalUnlockCost(crystalData); } }

        /// <summary>
        /// The player's CrashCoin/Wealth.
        /// </summary>
        public long playerWealth { get { return ServicesManager.playerDataService.GetTotalCrashCoin(); } }

        /// <summary>
        /// Same comparison Update uses to color the expedite cost.
        /// </summary>
        public bool canAffordEpedite { get { return expediteCost <= playerWealth; } }

        protected bool hasCrystalData { get { return crystalData != null; } }

        /// <summary>
        /// Delegate for notifications from the panel's button.
        /// This will pass the panel's crystal data as the parameter.
        /// </summary>
        public Action<CrystalData> onButtonPressed
        {
            get { return _onButtonPressed; }
            set
            {
                // Assigning a delegate re-arms the button that Awake and OnButtonPressed disable.
                actionButton.interactable = true;
                _onButtonPressed = value;
            }
        }

        /// <summary>
        /// Creates an instance of this object from prefab.
        /// </summary>
        public static CrystalStatusPanel Create(Transform atAnchor, bool stretchToFit = false)
        {
            CrystalStatusPanel statusPanelCtrl = null;
            if (prefab != null)
            {
                GameObject go = (GameObject)GameObject.Instantiate(prefab.gameObject);
                go.transform.SetParent(atAnchor, false);
                statusPanelCtrl = go.GetComponent<CrystalStatusPanel>();
                if (stretchToFit)
                {
                    RectTransform rt = go.GetComponent<RectTransform>();
                    rt.anchorMin = Vector2.zero;
                    rt.anchorMax = Vector2.one;
                    rt.sizeDelta = Vector2.zero;
                }
            }
            return statusPanelCtrl;
        }

        protected void Awake()
        {
            this.actionButton.onClick.AddListener(OnButtonPressed);
            // Assuming that every state needs the button right at state changeover
            actionButton.interactable = false;

            if (timerAnchor != null)
            {
                // The timer lives under timerAnchor, so toggling the anchor's active state shows
                // or hides the timer.
                _countdownTimer = CountdownTimer.Create(timerAnchor);
            }
        }

        protected void OnButtonPressed()
        {
            if (onButtonPressed != null)
            {
                // Disabled before invoking so a second press cannot repeat the action. It stays
                // off until a delegate is assigned or RefreshData makes it interactable.
                actionButton.interactable = false;
                onButtonPressed(this.crystalData);
            }
        }

        /// <summary>
        /// Full refresh of button label, and panel active state.
        /// </summary>
        public void RefreshData(CrystalData crystalData, bool isAppraisalInProgress = false)
        {
            // Analysis can start only when the player has a lab droid record. Without one, the
            // pending state shows the disabled label instead of the button and timer.
            bool canUnlock = ServicesManager.playerDataService.GetLabDroidData() != null; 
            this.crystalData = crystalData;

            // Everything is hidden first so each case only turns on what it needs, and a null
            // crystal leaves the panel blank.
            actionButton.gameObject.SetActive(false);
            actionAmountLabel.gameObject.SetActive(false);
            statusLabel.gameObject.SetActive(false);
            timerAnchor.gameObject.SetActive(false);
            analysisDisabledLabel.gameObject.SetActive(false);

            if (hasCrystalData)
            {
                lastState = crystalData.state;
                switch (crystalData.state)
                {
                    case CrystalData.State.Pending:
                        actionButton.gameObject.SetActive(canUnlock);
                        // While another appraisal runs, the Analyze button is shown but cannot be
                        // pressed.
                        actionButton.interactable = !isAppraisalInProgress;
                        actionButtonLabel.keyCache = LocalizationKey.Label_Analyze;
                        analysisDisabledLabel.gameObject.SetActive(!canUnlock);
                        timerAnchor.gameObject.SetActive(canUnlock);
                        break;
                    case CrystalData.State.InProgress:
                        actionButton.gameObject.SetActive(true);
                        actionButton.interactable = true;
                        actionButtonLabel.keyCache = LocalizationKey.Label_Expedite;
                        actionAmountLabel.gameObject.SetActive(true);
                        statusLabel.gameObject.SetActive(true);
                        statusLabel.keyCache = LocalizationKey.Label_Analyzing;
                        timerAnchor.gameObject.SetActive(true);
                        break;
                    case CrystalData.State.Completed:
                        actionButton.gameObject.SetActive(true);
                        actionButton.interactable = true;
                        actionButtonLabel.keyCache = LocalizationKey.Label_Claim;
                        statusLabel.gameObject.SetActive(true);
                        statusLabel.keyCache = LocalizationKey.Label_Analyzed;
                        timerAnchor.gameObject.SetActive(false);
                        break;
                }
            }
        }//RefreshData

        public void Update()
        {
            if (crystalData == null) { return; }

            // Entering Pending from another state restarts the clock animation from the beginning.
            if(lastState != crystalData.state && crystalData.state == CrystalData.State.Pending)
            {
                _countdownTimer.ResetAnimation();
            }

            switch (crystalData.state)
            {
                case CrystalData.State.InProgress:

                    // Remaining seconds are truncated to whole seconds, so 12.7 shows as 12.
                    // Because SetRemainingTime skips unchanged values, the text redraws about once
                    // per second rather than every frame.
                    _countdownTimer.SetRemainingTime(TimeSpan.FromSeconds((Int32)(crystalData.remainingSeconds)));
                    _countdownTimer.SetAnimating(true);

                    actionAmountLabel.text = string.Format("{0}", expediteCost);
                    // Wealth is re-read each frame so the cost recolors as coins change. For
                    // example, a cost of 50 with 40 coins shows red.
                    actionAmountLabel.color = (expediteCost <= playerWealth) ? Color.white : Color.red;
                    break;

                case CrystalData.State.Completed:
                    timerAnchor.gameObject.SetActive(false);
                    // Only a live InProgress-to-Completed change rebuilds the panel and cancels
                    // the completion notification. lastState is updated afterwards, so this runs
                    // once per transition.
                    if(lastState == CrystalData.State.InProgress)
                    {
                        RefreshData(crystalData);
                        NotificationsManager.Instance.CancelNotification(NotificationsManager.LOCAL_NOTIFICATION_CRYSTAL_COMPLETE);
                    }
                    break;
                case CrystalData.State.Pending:
                    _countdownTimer.SetRemainingTime(crystalData.appraisalTimeSpan);
                    // Pending shows the full appraisal duration with the clock held still.
                    _countdownTimer.SetAnimating(false);
                    break;
            }

            // Recorded after the switch so the next frame can detect transitions.
            lastState = crystalData.state;
        }
    }
}
