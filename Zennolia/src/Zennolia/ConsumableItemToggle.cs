/*
 * Shows a consumable reward as a toggle. Tapping it selects or deselects one unit when inventory
 * is available; when the count is empty it instead reports the linked bundle and a target rect
 * through a callback. RefreshData binds the consumable, the purchasable, the count and that
 * callback, then renders the count. Selection and count are coupled: a selected toggle displays
 * one less than its stored count, and a count of zero or less forces deselection. Each tap
 * dispatches a sound event through the root dispatcher.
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
    public class ConsumableItemToggle : MonoBehaviour
    {
        public Button button;
        public Image itemIcon;
        public TextMeshProUGUI inventoryText;
        public GameObject selector;
        public GameObject selectorBg;
        /// <summary>
        /// Rect handed to onDidSelectEmpty alongside the bundle when an empty toggle is tapped.
        /// </summary>
        public RectTransform pocketingTarget;

        public Shell.IPurchasable item { get; protected set; }
        public ConsumableData consumableData { get; protected set; }
        public int inventoryCount { get; protected set; }

        public static ConsumableItemToggle prefab
        {
            get { return ZennoliaController.consumableItemTogglePrefab; }
        }

        public Action<ShopBundle, RectTransform> onDidSelectEmpty;

        protected bool _isSelected = false;

        public static ConsumableItemToggle Create(Transform atAnchor)
        {
            ConsumableItemToggle buttonBaseCtrl = null;
            if (prefab != null)
            {
                GameObject go = (GameObject)GameObject.Instantiate(prefab.gameObject);
                go.transform.SetParent(atAnchor, false);
                buttonBaseCtrl = go.GetComponent<ConsumableItemToggle>();
            }

            return buttonBaseCtrl;
        }

        public bool isSelected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                selector.SetActive(isSelected);
                selectorBg.SetActive(isSelected);
            }
        }

        virtual protected void Awake()
        {
            button.onClick.AddListener(OnButton);
            // Goes through the setter so the selector and its background start hidden.
            isSelected = false;
        }

        /// <summary>
        /// Display Reward item ready for selection
        /// Reward does not support Shop items (do not have affordability cost)
        /// </summary>
        virtual public void RefreshData(Shell.ConsumableData consumableData, Shell.IPurchasable item, int inventoryCount, Action<ShopBundle, RectTransform> cbDidSelectEmpty)
        {
            this.item = item;
            this.consumableData = consumableData;
            if (consumableData != null)
            {
                itemIcon.sprite = consumableData.GetTemplate().Icon;
            }
            this.onDidSelectEmpty = cbDidSelectEmpty;
            UpdateInventoryCount(inventoryCount);
        }

        /// <summary>
        /// Updates item count
        /// </summary>
        virtual public void UpdateInventoryCount(int inventoryCount)
        {
            this.inventoryCount = inventoryCount;
            // Forcing deselection at zero keeps the display from going negative; a selected count
            // of 0 would otherwise show -1.
            if (inventoryCount <= 0)
            {
                isSelected = false;
            }
            inventoryText.text = string.Format("{0}", inventoryCount + (isSelected?-1:0));
        }

        virtual protected void OnButton()
        {
            // With stock, a tap flips selection, plays the on or off sound and re-renders. For
            // example, 2 in stock shows 1 when selected and 2 when not.
            if (inventoryCount > 0)
            {
                isSelected = !isSelected;
				Shell.ServicesManager.rootDispatcher.Dispatch(Shell.ShellEvent.SoundEvent, isSelected?Shell.SoundEvent.SelectOn:Shell.SoundEvent.SelectOff);
                UpdateInventoryCount(inventoryCount);
            }
            else
            {
				Shell.ServicesManager.rootDispatcher.Dispatch(Shell.ShellEvent.SoundEvent, isSelected?Shell.SoundEvent.SelectOn:Shell.SoundEvent.ButtonPress);
                // The item is cast to ShopBundle, so a purchasable of any other type reaches the
                // callback as null.
                if (onDidSelectEmpty != null) onDidSelectEmpty(this.item as ShopBundle, this.pocketingTarget);
            }
        }
	} // class
}
