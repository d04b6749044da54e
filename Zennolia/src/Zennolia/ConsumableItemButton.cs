/*
 * Displays one consumable either as a shop entry with cost, title and currency icon, or as a
 * reward entry showing only its icon and inventory count. Create instantiates the registered
 * prefab under an anchor and returns null when none is set. SetShopItem or SetRewardItem records
 * the mode and data. Both then go through SetItem, which clears selection, writes the count,
 * colors the cost and shows the shop and title panes only in Shop mode. Clicks pass the button
 * itself to the callback given to SetShopItem, and isSelected toggles the selector graphic.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Shell;

namespace Zennolia
{
    /// <summary>
    /// Shop Item Button holds shop item or reward item
    /// </summary>
    public class ConsumableItemButton : MonoBehaviour, IShopItemButton
    {
        public enum Mode
        {
            Shop,
            Reward,
        }

        public static ConsumableItemButton prefab
        {
            get { return ZennoliaController.consumableItemButtonPrefab; }
        }

        public Button button;
        public LocalizationController titleTextLoc;
        public Image itemIcon;
        public GameObject crashCoinIcon;
        public GameObject salvageIcon;
        public TextMeshProUGUI costText;
        public TextMeshProUGUI inventoryText;
        public GameObject shopPane;
        public GameObject titlePane;
        public GameObject selector;

        /// <summary>
        /// Set only by SetShopItem; consumableData is set only by SetRewardItem, so each is stale
        /// or null in the other mode.
        /// </summary>
        public IPurchasable item { get; protected set; }
        public ConsumableData consumableData { get; protected set; }
        public Mode mode { get; protected set; }
        public int inventoryCount { get; protected set; }

        protected Action<IShopItemButton> onButton;
        public Action<IShopItemButton> onDidSelectEmpty;
        
        protected bool _isSelected = false;

        public Button uiButton { get { return button; } }


        public static ConsumableItemButton Create(Transform atAnchor)
        {
            ConsumableItemButton buttonBaseCtrl = null;
            if (prefab != null)
            {
                GameObject go = (GameObject)GameObject.Instantiate(prefab.gameObject);
                go.transform.SetParent(atAnchor, false);
                buttonBaseCtrl = go.GetComponent<ConsumableItemButton>();
            }

            return buttonBaseCtrl;
        }

        public bool isSelected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                // Setting this does not rewrite the inventory text. Call UpdateInventoryCount
                // afterwards for the displayed count to reflect the unit reserved by selection.
                selector.SetActive(isSelected);
            }
        }

        virtual protected void Awake()
        {
            button.onClick.AddListener(OnButton);
        }

        /// <summary>
        /// Displays Shop Item
        /// </summary>
        virtual public void SetShopItem(Shell.IPurchasable item, int inventoryCount, bool isAffordable, Action<IShopItemButton> onButton)
        {
            mode = Mode.Shop;
            this.item = item;
            // A null item leaves the previous icon, title and cost visuals in place, while mode,
            // callback and count are still updated.
            if (item != null)
            {
                itemIcon.sprite = item.Icon;
                titleTextLoc.keyCache = item.Name;
                // Only these two currencies have icons, so any other cost currency shows neither.
                crashCoinIcon.SetActive(item.Cost.Item == "crashCoin");
                salvageIcon.SetActive(item.Cost.Item == "salvage");
                costText.text = string.Format("{0}", item.Cost.Amount);
            }
            this.onButton = onButton;
            SetItem(inventoryCount, isAffordable);
        }

        /// <summary>
        /// Displays Reward item ready for selection
        /// Rewards do not support Shop items (do not have affordability cost)
        /// </summary>
        virtual public void SetRewardItem(Shell.ConsumableData consumableData, int inventoryCount)
        {
            mode = Mode.Reward;
            this.consumableData = consumableData;
            if (consumableData != null)
            {
                itemIcon.sprite = consumableData.GetTemplate().Icon;
            }
            // Only onDidSelectEmpty is cleared here; whatever onButton was set earlier stays in
            // place.
            onDidSelectEmpty = null;
            // Reward entries carry no cost, so affordability is passed as false.
            SetItem(inventoryCount, false);
        }

        /// <summary>
        /// Displays Shop/Reward item ready for selection
        /// </summary>
        virtual protected void SetItem(int inventoryCount, bool isAffordable)
        {
            // Clearing selection first means the count written next is shown unreduced.
            isSelected = false;
            UpdateInventoryCount(inventoryCount);
            UpdateAffordability(isAffordable);
            shopPane.SetActive(mode == Mode.Shop);
            titlePane.SetActive(mode == Mode.Shop);
        }

        /// <summary>
        /// Updates item count
        /// </summary>
        virtual public void UpdateInventoryCount(int inventoryCount)
        {
            this.inventoryCount = inventoryCount;
            // A selected item shows one fewer than it holds. For example, 3 in inventory displays
            // 2 while selected, but the stored count stays 3.
            inventoryText.text = string.Format("{0}", inventoryCount + (isSelected?-1:0));
        }

        /// <summary>
        /// Updates item affordability
        /// </summary>
        virtual public void UpdateAffordability(bool isAffordable)
        {
            costText.color = isAffordable ? Color.white : Color.red;
        }

        virtual protected void OnButton()
        {
            if (onButton != null) onButton(this);
        }
	}
}
