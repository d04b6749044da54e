/*
 * Drives directional focus on the ships screen from FocusManager events. The targets form a
 * hand-built grid. The ship select list sits on the left. The loadout tabs are stacked droid,
 * weapon, body, and the repair, stats and test buttons run left to right beneath them. Each tab is
 * addressed by the parent object of its group. Each ship's clickable Button is the first child of
 * its ShipButton. Ship lookups walk the scroll content's children and skip buttons that IsEnabled
 * rejects. While the site is locked, events are ignored and the cursor is hidden.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Zennolia;

public class ShipsFocusManager : FocusManager {
	public Zennolia.ShipsView shipsView;
	
	protected override void HandleSelectionChanged(GameObject o) {
		// Any selection outside the ship list, main buttons and loadout tabs is replaced by the
		// default focus from BecameActive(false).
		if(IsShipSelectButton(o))
			SetFocusOn(o);
		else if(IsMainButton(o))
			SetFocusOn(o);
		else if(IsLoadoutPanelGroupButton(o))
			SetFocusOn (o);
		else
			BecameActive(false);
	}

	public override void BecameInactive() {
		FocusManager.ShowCursor();
	}

	public override void BecameActive(bool wasPoppedTo) {
		if(!ZennoliaController.IsSiteLocked(siteType)) {
			// Returning to this screen restores the last selection, which HandleSelectionChanged
			// checks again.
			if(wasPoppedTo)
				HandleSelectionChanged(_lastSelection);
			else
				SetFocusOn(shipsView.repairButton);
		}
		else {
			FocusManager.HideCursor();
		}
	}

	public override void ProcessEvent(FocusManagerEvent e) {
		if(ZennoliaController.IsSiteLocked(siteType))
			return;
		
		// With no valid selection, neither the grid moves nor base.ProcessEvent run.
		GameObject o = EnsureValidSelection();
		
		if(o == null) {
			return;
		}
		
		// Up from any of the three main buttons goes to the body tab, the bottom of the tab stack.
		if(o == shipsView.repairButton.gameObject) {
			if(e.moveDirection == MoveDirection.Right)
				SetFocusOn(shipsView.statsButton);
			else if(e.moveDirection == MoveDirection.Left)
				SetFocusOnCurrentShip();
			else if(e.moveDirection == MoveDirection.Up)
				SetFocusOn(shipsView.shipLoadoutPanel.bodyGroup.transform.parent.gameObject);
		}
		else if(o == shipsView.statsButton.gameObject) {
			if(e.moveDirection == MoveDirection.Right)
				SetFocusOn(shipsView.testButton);
			else if(e.moveDirection == MoveDirection.Left)
				SetFocusOn(shipsView.repairButton);
			else if(e.moveDirection == MoveDirection.Up)
				SetFocusOn (shipsView.shipLoadoutPanel.bodyGroup.transform.parent.gameObject);
		}
		else if(o == shipsView.testButton.gameObject) {
			if(e.moveDirection == MoveDirection.Left)
				SetFocusOn(shipsView.statsButton);
			else if(e.moveDirection == MoveDirection.Up)
				SetFocusOn (shipsView.shipLoadoutPanel.bodyGroup.transform.parent.gameObject);
		}
		// Tabs
		else if(o == shipsView.shipLoadoutPanel.bodyGroup.transform.parent.gameObject) {
			if(e.moveDirection == MoveDirection.Left)
				SetFocusOnCurrentShip();
			else if(e.moveDirection == MoveDirection.Up)
				SetFocusOn(shipsView.shipLoadoutPanel.weaponGroup.transform.parent.gameObject);
			else if(e.moveDirection == MoveDirection.Down)
				SetFocusOn(shipsView.statsButton);
		}
		else if(o == shipsView.shipLoadoutPanel.weaponGroup.transform.parent.gameObject) {
			if(e.moveDirection == MoveDirection.Left)
				SetFocusOnCurrentShip();
			else if(e.moveDirection == MoveDirection.Up)
				SetFocusOn(shipsView.shipLoadoutPanel.droidGroup.transform.parent.gameObject);
			else if(e.moveDirection == MoveDirection.Down)
				SetFocusOn(shipsView.shipLoadoutPanel.bodyGroup.transform.parent.gameObject);
		}
		else if(o == shipsView.shipLoadoutPanel.droidGroup.transform.parent.gameObject) {
			if(e.moveDirection == MoveDirection.Left)
				SetFocusOnCurrentShip();
			else if(e.moveDirection == MoveDirection.Down)
				SetFocusOn(shipsView.shipLoadoutPanel.weaponGroup.transform.parent.gameObject);
		}
		// Ship Select Buttons
		else if(IsShipSelectButton(o)) {
			// A valid child index, because IsShipSelectButton already matched o.
			int index = GetShipSelectButtonIndex(o);
			
			if(e.moveDirection == MoveDirection.Down) {
				int nextIndex = GetNextShipSelectButtonIndex(index);
				
				// Down past the last enabled ship moves to the repair button, while Up past the
				// first one leaves focus where it is.
				if(nextIndex >= 0)
					SetFocusOn(GetShipButtonButton(GetShipButton(nextIndex)));
				else
					SetFocusOn(shipsView.repairButton);
			}
			else if(e.moveDirection == MoveDirection.Right) {
				SetFocusOn(shipsView.repairButton);
			}
			else if(e.moveDirection == MoveDirection.Up) {
				int prevIndex = GetPrevShipSelectButtonIndex(index);

				if(prevIndex >= 0)
					SetFocusOn(GetShipButtonButton(GetShipButton(prevIndex)));
			}
		}
		
		// Runs after the grid move for every event that gets past the lock and null checks.
		base.ProcessEvent (e);
	}
	
	/// <summary>
	/// Returns null for an index past the last child.
	/// </summary>
	ShipButton GetShipButton(int i) {
		RectTransform scrollContent = shipsView.shipScrollRect.content;
		
		if (i < scrollContent.childCount)
			return scrollContent.GetChild(i).GetComponent<ShipButton>();
		else
			return null;
	}
	
	/// <summary>
	/// Every child must carry a ShipButton, because IsSelected is called unchecked. If none is
	/// selected, focus stays put.
	/// </summary>
	void SetFocusOnCurrentShip() {
		RectTransform scrollContent = shipsView.shipScrollRect.content;
		
		for (int i = 0; i != scrollContent.childCount; ++i) {
			Transform child = scrollContent.GetChild(i);
			ShipButton shipButton = child.GetComponent<ShipButton>();
			
			if(shipButton.IsSelected()) {
				SetFocusOn(GetShipButtonButton(shipButton));
				return;
			}
		}
	}
	
	/// <summary>
	/// Returns the child index whose inner Button is o and enabled, or -1.
	/// </summary>
	int GetShipSelectButtonIndex(GameObject o) {
		RectTransform scrollContent = shipsView.shipScrollRect.content;
		
		for (int i = 0; i != scrollContent.childCount; ++i) {
			Transform child = scrollContent.GetChild(i);
			
			Button button = GetShipButtonButton(child.gameObject);
			
			if(button != null && button.gameObject == o && IsEnabled(button)) {
				return i;
			}
				
		}
		
		return -1;
	}
	
	/// <summary>
	/// With four children, index 1 and child 2 disabled, this returns 3. If no later child
	/// qualifies, it returns -1.
	/// </summary>
	int GetNextShipSelectButtonIndex(int index) {
		RectTransform scrollContent = shipsView.shipScrollRect.content;
		
		for (int i = index + 1; i != scrollContent.childCount; ++i) {
			Transform child = scrollContent.GetChild(i);
			
			Button button = GetShipButtonButton(child.gameObject);
			
			if(button != null && IsEnabled(button))
				return i;
		}
		
		return -1;
	}
	
	int GetPrevShipSelectButtonIndex(int index) {
		RectTransform scrollContent = shipsView.shipScrollRect.content;
		
		for (int i = index - 1; i >= 0; --i) {
			Transform child = scrollContent.GetChild(i);
			Button button = GetShipButtonButton(child.gameObject);
			
			if(button != null && IsEnabled(button))
				return i;
		}
		
		return -1;
	}	
	
	bool IsShipSelectButton(GameObject o) {
		return GetShipSelectButtonIndex(o) >= 0;
	}
	
	/// <summary>
	/// The clickable Button lives on the ShipButton's first child, not on the ShipButton object.
	/// </summary>
	Button GetShipButtonButton(ShipButton b) {
		if(b.transform.childCount > 0)
			return b.transform.GetChild(0).GetComponent<Button>();
		return null;
	}
	
	Button GetShipButtonButton(GameObject o) {
		ShipButton b = o.GetComponent<ShipButton>();
		
		if(b != null)
			return GetShipButtonButton(b);
		return null;
	}
	
	bool IsMainButton(GameObject o) {
		return o == shipsView.repairButton.gameObject || o == shipsView.testButton.gameObject || o == shipsView.statsButton.gameObject;
	}
	
	bool IsLoadoutPanelGroupButton(GameObject o) {
		return o == shipsView.shipLoadoutPanel.droidGroup.transform.parent.gameObject || 
				o == shipsView.shipLoadoutPanel.bodyGroup.transform.parent.gameObject ||
				o == shipsView.shipLoadoutPanel.weaponGroup.transform.parent.gameObject;
	}
}
