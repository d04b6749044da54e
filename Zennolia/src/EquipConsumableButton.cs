/*
 * Shows one consumable item as a button with its name, quantity and an equipped or normal look.
 * RegisterItem stores the item, fills both labels and resets the look to inactive. The quantity
 * setter rewrites the amount label on each assignment. Clicks reach OnClickHander and are passed
 * on to the OnClickEvent subscriber, which gets this button.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class EquipConsumableButton : MonoBehaviour {
	public Image itemBackground;
	public Image itemBackgroundEquipped;
	public Text itemPlusLabel;
	public Text itemNameLabel;
	public Text itemAmountLabel;
	public Button button;
	protected bool _isActive = false;
	public System.Action<EquipConsumableButton> OnClickEvent;
	protected Shell.ConsumableTemplate _bundleItem = null;
	protected int _quantity = 0;

	public Color TextColorActive = new Color32( 255, 204, 102, 255 );
	public Color TextColorInactive = new Color32( 95, 144, 170, 255 );


	//		Properties
	//
	public Shell.ConsumableTemplate bundleItem { get { return _bundleItem; } }
	/// <summary>
	/// The setter writes the label as well, so itemAmountLabel must be assigned before quantity is
	/// set.
	/// </summary>
	public int quantity { get{ return _quantity; } set{ _quantity = value; itemAmountLabel.text = _quantity.ToString(); } }


	//		Methods
	//
	public void RegisterItem( Shell.ConsumableTemplate item, int quantity ) {
		_bundleItem = item;
		this.quantity = quantity;

		itemNameLabel.text = item.Name;

		// Assigning through the property, not the field, applies the normal background and
		// inactive text colors.
		this.isActive = false;
	}

	public void OnClickHander() {
		// With no subscriber, the click is ignored.
		if (null != OnClickEvent) {
			OnClickEvent(this);
		}
	}

	public bool isActive {
		get { 
			return _isActive;
		} 

		set { 
			_isActive = value; 
			// Exactly one of the two backgrounds is visible in either state.
			if (_isActive) {
				itemBackground.gameObject.SetActive( false );
				itemBackgroundEquipped.gameObject.SetActive( true );

				itemNameLabel.color = TextColorActive;
				itemPlusLabel.color = TextColorActive;
			}
			else {
				itemBackground.gameObject.SetActive( true );
				itemBackgroundEquipped.gameObject.SetActive( false );

				itemNameLabel.color = TextColorInactive;
				itemPlusLabel.color = TextColorInactive;
			}
		}
	}
}
