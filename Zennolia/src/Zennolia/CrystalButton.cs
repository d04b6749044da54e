using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Shell;

namespace Zennolia
{
    /// <summary>
    /// Used for Slot Carousel and Dropdown Slots
    /// Crystal Button display layout is determined by controller's local scale
    /// </summary>
    public class CrystalButton : MonoBehaviour
    {
        /// <summary>
        /// For locked slots where the crystal is unknown to player (not owned)
        /// </summary>
        public enum BgIcon
        {
            Unowned,
            Empty,
        }

        public static CrystalButton prefab
        {
            get { return ZennoliaController.crystalButtonPrefab; }
        }

        /// <summary>
        /// Icon is either actual crystal icon or background icon (unknown or empty)
        /// </summary>
        public Image icon;

        /// <summary>
        /// Full Size vs. Icon Only
        /// </summary>
        public GameObject card;

        /// <summary>
        /// Glows when selected
        /// </summary>
        public GameObject selectionHighlight;

        /// <summary>
        /// Sprite changes based on Full Size vs. IconOnly mode.
        /// 
        /// Prior to height multiplier, two different masks existsd.
        /// </summary>
        public GameObject buttonOverlay;

        public Button button;

        /// <summary>
        /// Label shows crystal's mission level if not IconOnly mode
        /// </summary>
        public TextMeshProUGUI missionLabel;

        [Header("Sprites")]
        /// <summary>
        /// Locked slot shows this if slot's crystal is not owned by the player
        /// </summary>
        public Sprite unownedSprite;

        /// <summary>
        /// Locked slot shows this if slot is not owned by the player
        /// </summary>
        public Sprite emptySprite;

        /// <summary>
        /// Used once while crystal displayed in the full style.
        /// 
        /// There are different mask images for full style and icon-only
        /// style based on set height.
        /// </summary>
        public Sprite buttonOverlaySpriteFullSize;

        /// <summary>
        /// Used while the crystal is displayed as an icon only.
        /// 
        /// There are different mask images for fulls style and icon-only
        /// style based on set height.
        /// </summary>
        public Sprite buttonOverlaySprite;

        /// <summary>
        /// Selecting a crystal button notifies the SlotCarousel's onButton delegate
        /// and passes itself to the listener. It does NOT affect this value.
        /// </summary>
        Action<CrystalButton> onButton;

        /// <summary>
        /// Selection: Yes/No
        /// </summary>
        public bool isSelected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                // The highlight shows only on a filled slot. Selecting an empty or missing slot
                // sets the flag without any glow.
                selectionHighlight.SetActive(_isSelected && hasCrystal);
            }
        }
        protected bool _isSelected = false;

        /// <summary>
        /// Slot Data
        /// </summary>
        public CrystalData slotData { get; protected set; }

        /// <summary>
        /// Natural button or for reorder
        /// </summary>
        public bool isButton { get; protected set; }

        /// <summary>
        /// Status indicator attached to button
        /// </summary>
        public AlertArrow alertArrow { get; protected set; }
        /// <summary>
        /// Idle animations.
        /// </summary>
        CrystalData.State prevDataState;
        Animator _iconAnimator;
        Animator _rootAnimator;
        public float iconOnlyScale = 0.8f;
        Vector3 _iconDefaultScale = Vector3.one;
        Vector2 _iconDefaultPosition;

        public bool hasSlotData { get { return (slotData != null); } }
        /// <summary>
        /// Without slot data, isOwned and hasCrystal are false and dataState reads as Unowned.
        /// </summary>
        public bool isOwned { get { return (hasSlotData && slotData.state != CrystalData.State.Unowned); } }
        public bool hasCrystal  { get { return (hasSlotData && slotData.Status == SlotStatus.Filled); } }
        public CrystalData.State dataState { get { return hasSlotData ? slotData.state : CrystalData.State.Unowned; } }

        /// <summary>
        /// Zero for any slot that is not Filled.
        /// </summary>
        public TimeSpan appraisalTimeSpan { get { return hasCrystal ? slotData.appraisalTimeSpan : TimeSpan.Zero; } }

        virtual protected void Awake()
        {
            if (button != null) button.onClick.AddListener(OnButton);

            _rootAnimator = this.gameObject.GetComponent<Animator>();
            _iconAnimator = icon.gameObject.GetComponent<Animator>();

            RectTransform iconRect = icon.GetComponent<RectTransform>();
            _iconDefaultScale = iconRect.localScale;
            _iconDefaultPosition = iconRect.anchoredPosition;
        }

        /// <summary>
        /// Reapplies the animator bools when the object becomes active, since the state may have
        /// changed while it was inactive.
        /// </summary>
        protected void OnEnable()
        {
            UpdateAnimatorStates();
        }

        virtual protected void OnButton()
        {
            if (onButton != null) onButton(this);
        }

        /// <summary>
        /// Creates an instance of the crystal button.
        /// </summary>
        public static CrystalButton Create(Transform atAnchor)
        {
            CrystalButton buttonBaseCtrl = null;
            if (prefab != null)
            {
                GameObject go = (GameObject)GameObject.Instantiate(prefab.gameObject);
                go.transform.SetParent(atAnchor, false);
                buttonBaseCtrl = go.GetComponent<CrystalButton>();
            }

            return buttonBaseCtrl;
        }

        /// <summary>
        /// Sets slot data, changes visual mode full vs. icon, sets title text and icon icons based on the status and selection status of crystal button
        /// </summary>
        public virtual void RefreshData(CrystalData crystalSlotData, bool showFullSize, LevelData levelData, Action<CrystalButton> cbButton)
        {
            slotData = crystalSlotData;

            // In icon-only mode the Button component is disabled, so the slot takes no clicks.
            // UpdateAnimatorStates also skips the root animator in that case.
            button.enabled = showFullSize;

            if (icon != null)
            {
                RectTransform rectTransform = icon.GetComponent<RectTransform>();

                // Zero out position/scale for consistency
                if (!showFullSize)
                {
                    // The icon is shrunk to iconOnlyScale and centred. With the default 0.8, a
                    // 100-unit icon draws at 80.
                    rectTransform.localScale = Vector3.one * iconOnlyScale;
                    rectTransform.anchoredPosition = Vector2.zero;
                }
                else
                {
                    rectTransform.localScale = _iconDefaultScale;
                    rectTransform.anchoredPosition = _iconDefaultPosition;
                }

                // Empty wins over Unowned: a slot that is not Filled always shows emptySprite,
                // whatever its state.
                if (!hasCrystal)
                {
                    icon.sprite = emptySprite;
                }
                else if (dataState == CrystalData.State.Unowned) // Unowned - doesn't know which icon+title - gets generic Unknown icon+title
                {
                    icon.sprite = unownedSprite;
                }
                else // Owned - valid icon+title
                {
                    // Reached only for a filled slot whose state is not Unowned, so GetTemplate is
                    // called only for a crystal the player knows.
                    icon.sprite = crystalSlotData.GetTemplate().Icon;
                }
            }

            // isSelected toggling between IconOnly vs. Full - asure no selected highlight on Unknown slots
            if (dataState != prevDataState)
            {
                isSelected = false;
            }

            // Update: slot button is hidden when full is not shown
            card.SetActive(showFullSize);
            // In icon-only mode the overlay always shows. In full size it shows only over a filled
            // slot.
            buttonOverlay.SetActive(!showFullSize || hasCrystal);

            UnityEngine.UI.Image overlay = buttonOverlay.GetComponent<UnityEngine.UI.Image>();
            if(overlay != null)
            {
                overlay.sprite = showFullSize ? buttonOverlaySpriteFullSize : buttonOverlaySprite;
            }

            if (showFullSize)
            {
                if (hasCrystal && levelData != null)
                {
                    // Expert missions prefix the episode number with X. Episode 4 gives the Sector
                    // label, a newline, then "X4", or "4" for a normal mission.
                    string format = levelData.isExpertMission ? "{0}\nX{1}" : "{0}\n{1}";
                    missionLabel.text = string.Format(format,
                        LocalizationController.LocalizeString(LocalizationKey.Label_Sector),
                        levelData.episodeNumber);
                }
                else
                {
                    // In icon-only mode missionLabel is left as it was, because the card holding
                    // it is hidden.
                    missionLabel.text = string.Empty;
                }
            }

            // Must be set before UpdateAnimatorStates, which reads prevDataState as the current
            // state.
            prevDataState = dataState;

            UpdateAnimatorStates();

            // The callback is assigned last, so a refresh never fires it.
            onButton = cbButton;
        }

        protected void UpdateAnimatorStates()
        {
            // Being positive that the animator is enabled is quite difficult, however the animator attached
            // to the button has still been known to throw errors even while being disabled, but initalized.
            if (_iconAnimator != null && _iconAnimator.isInitialized)
            {
                _iconAnimator.SetBool("Completed", prevDataState == CrystalData.State.Completed);
                _iconAnimator.SetBool("InProgress", prevDataState == CrystalData.State.InProgress);
            }

            // Changing state on disabled states is kinda wonky, however it's possible to change to 
            // idle/pending states while the button is disabled due to on-demand transitions.
            if (button.enabled && _rootAnimator != null && _rootAnimator.isInitialized)
            {
                _rootAnimator.SetBool("Completed", prevDataState == CrystalData.State.Completed);
                _rootAnimator.SetBool("InProgress", prevDataState == CrystalData.State.InProgress);
            }
        }

    } // class
}
