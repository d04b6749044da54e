/*
 * Maps directional and cancel input onto the droid laboratory screen. HandleSelectionChanged keeps
 * a new selection only if it is the enabled action button, the enabled droid button, the close
 * button, an enabled slot or an enabled crystal drop item, and otherwise resets focus through
 * BecameActive. ProcessEvent moves focus between these controls by direction, treating the drop
 * items as a grid of rows of four keyed by child position in the drop container, and then always
 * passes the event to the base class. While the tutorial step "tut-shell-droidlab-3" is active,
 * some rules relax so focus can reach slot 0 and selections outside the enabled slots are kept.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using Zennolia;

public class DroidLaboratoryFocusManager : FocusManager {

	/// <summary>
	/// Screen whose controls are navigated; it must be assigned before any selection or input event
	/// arrives.
	/// </summary>
	public DroidLaboratoryView view;
	
	#region FocusManager
	
	protected override void HandleSelectionChanged(GameObject o) {
		if (o == view.statusPanel.actionButton.gameObject && IsEnabled(view.statusPanel.actionButton)) {
			SetFocusOn(o);
		}
		else if (o == view.droidButton.button.gameObject && IsEnabled(view.droidButton.button)) {
			SetFocusOn(o);
		}
		else if (o == view.closeButton.gameObject) {
			SetFocusOn(o);
		}
		else {
			// Slot Buttons.
			int index = GetSlotButtonIndex(o);
			// During this tutorial step any selection that is not an enabled slot is kept, before
			// the drop item check could reject it.
			if (index == -1 && Singleton<TutorialManager>.Instance.isTutorialActive && Singleton<TutorialManager>.Instance.activeTutorial.id == "tut-shell-droidlab-3") {
				SetFocusOn(o);
				return;
			}
			if (index >= 0) {
				SetFocusOn(o);
			}
			else {
				// Items.
				index = GetValidCrystalDropButtonIndex(o);
				if (index >= 0) {
					SetFocusOn(o);
				}
				else {
					// Unrecognised or disabled selections fall back to the default focus order.
					BecameActive(false);
				}
			}
		}
	}
	
	public override void BecameActive(bool wasPoppedTo = false) {
		if (wasPoppedTo) {
			// Returning to this screen re-validates the last selection; if it is no longer valid,
			// HandleSelectionChanged falls back to the defaults.
			HandleSelectionChanged(_lastSelection);
		}
		else {
			// Default order: the enabled action button, then the selected slot, then the droid
			// button, then the close button.
			if (IsEnabled(view.statusPanel.actionButton)) {
				SetFocusOn(view.statusPanel.actionButton);
			}
			else {
				// Slot Buttons.
				int index = GetHighlightedSlotButtonIndex();
				if (index >= 0) {
					SetFocusOn(view.slotButtons[index]);
				}
				else if (IsEnabled(view.droidButton)) {
					// DroidButton.
					SetFocusOn(view.droidButton.button);
				}
				else {
					// Close button.
					SetFocusOn(view.closeButton);
				}
			}
		}
	}
	
	public override void ProcessEvent(FocusManagerEvent e) {
		if (e.cancelPressed) {
			// Cancel jumps to the close button whatever is focused.
			ShortcutToCloseButton(view.closeButton);
		}
		else {
			GameObject o = EnsureValidSelection();
			if (o != null) {
				// Droid button.
				if (o == view.droidButton.button.gameObject) {
					if (e.moveDirection == MoveDirection.Down) {
						if (IsEnabled(view.statusPanel.actionButton)) {
							SetFocusOn(view.statusPanel.actionButton);
						}
					}
					else if (e.moveDirection == MoveDirection.Right) {
						// Passing -1 makes the search start at slot 0, giving the first enabled
						// slot.
						int nextIndex = GetNextSlotButtonIndex(-1);
						// In the tutorial step, slot 0 is focused even when no slot is enabled.
						if (nextIndex == -1 && Singleton<TutorialManager>.Instance.isTutorialActive && Singleton<TutorialManager>.Instance.activeTutorial.id == "tut-shell-droidlab-3") {
							SetFocusOn(view.slotButtons[0].button);
						}
						if (nextIndex >= 0) {
							SetFocusOn(view.slotButtons[nextIndex].button);
						}
					}
				}
				// Action button.
				else if (o == view.statusPanel.actionButton.gameObject) {
					if (e.moveDirection == MoveDirection.Up || e.moveDirection == MoveDirection.Left) {
						// Droid button.
						if (IsEnabled(view.droidButton.button)) {
							SetFocusOn(view.droidButton.button);
						}
					}
					else if (e.moveDirection == MoveDirection.Right) {
						FocusFirstDropItem();
					}
				}
				// Close button.
				else if (o == view.closeButton.gameObject) {
					if (e.moveDirection == MoveDirection.Left || e.moveDirection == MoveDirection.Down) {
						// Passing the slot count makes the search start at the last slot, giving
						// the rightmost enabled one, or the droid button if none is enabled.
						int prevIndex = GetPrevSlotButtonIndex(view.slotButtons.Length);
						if (prevIndex >= 0) {
							SetFocusOn(view.slotButtons[prevIndex].button);
						}
						else {
							SetFocusOn(view.droidButton.button);
						}
					}
				}
				else {
					// Slot Buttons.
					int index = GetSlotButtonIndex(o);
					// In the tutorial step, Left from an unrecognised selection goes to the droid
					// button; the drop item checks below still run because index stays -1.
					if (index == -1 && Singleton<TutorialManager>.Instance.isTutorialActive && Singleton<TutorialManager>.Instance.activeTutorial.id == "tut-shell-droidlab-3" && e.moveDirection == MoveDirection.Left) {
						SetFocusOn(view.droidButton.button);
					}
					if (index >= 0) {
						if (e.moveDirection == MoveDirection.Left) {
							// Left past the first enabled slot leaves the slots for the droid
							// button.
							int prevIndex = GetPrevSlotButtonIndex(index);
							if (prevIndex >= 0) {
								SetFocusOn(view.slotButtons[prevIndex].button);
							}
							else {
								SetFocusOn(view.droidButton.button);
							}
						}
						else if (e.moveDirection == MoveDirection.Right) {
							int nextIndex = GetNextSlotButtonIndex(index);
							if (nextIndex >= 0) {
								SetFocusOn(view.slotButtons[nextIndex].button);
							}
						}
						else if (e.moveDirection == MoveDirection.Down) {
							if (IsEnabled(view.statusPanel.actionButton)) {
								SetFocusOn(view.statusPanel.actionButton);
							}
						}
					}
					else {
						// Items.
						int dropIndex = GetValidCrystalDropButtonIndex(o);
						if (dropIndex >= 0) {
							// Move to prev button.
							if (e.moveDirection == MoveDirection.Left) {
								int prevIndex = GetPrevCrystalDropButtonIndex(dropIndex);
								// Left stays within the row; at its start focus leaves the grid
								// for the action button, or failing that the droid button.
								if (prevIndex >= 0 && IsSameCrystalDropRow(prevIndex, dropIndex)) {
									FocusCrystalDropButton(prevIndex);
								}
								else if (IsEnabled(view.statusPanel.actionButton)) {
									SetFocusOn(view.statusPanel.actionButton);
								}
								else if (IsEnabled(view.droidButton)) {
									SetFocusOn(view.droidButton.button);
								}
							}
							// Move to next button.
							else if (e.moveDirection == MoveDirection.Right) {
								int nextIndex = GetNextCrystalDropButtonIndex(dropIndex);
								if (nextIndex >= 0 && IsSameCrystalDropRow(nextIndex, dropIndex)) {
									FocusCrystalDropButton(nextIndex);
								}
							}
							// Move up from top items to slots.
							else if (e.moveDirection == MoveDirection.Up) {
								bool handled = false;
								// Rows hold four items, so indices 4 and up are in a lower row.
								// Both searches start at dropIndex - 4, the item directly above:
								// the first scans rightwards, the second leftwards, and a hit in
								// the same row as dropIndex is rejected. Example: from 6, index 2
								// is tried, then 3; if both are disabled, 1 then 0.
								if (dropIndex >= 4) {
									// Attempt to choose neighbor on right side.
									int nextIndex = GetNextCrystalDropButtonIndex(dropIndex - 5);
									if (nextIndex >= 0 && !IsSameCrystalDropRow(nextIndex, dropIndex)) {
										FocusCrystalDropButton(nextIndex);
										handled = true;
									}
									else {
										// Attempt to choose neighbor on left side.
										int prevIndex = GetPrevCrystalDropButtonIndex(dropIndex - 3);
										if (prevIndex >= 0 && !IsSameCrystalDropRow(prevIndex, dropIndex)) {
											FocusCrystalDropButton(prevIndex);
											handled = true;
										}
									}
								}
								// From the top row, or when nothing above is enabled, Up leaves
								// the grid for the first enabled slot.
								if (!handled) {
									int nextIndex = GetNextSlotButtonIndex(-1);
									if (nextIndex >= 0) {
										SetFocusOn(view.slotButtons[nextIndex].button);
									}
								}
							}
							// Move down from top items to bottom items.
							else if (e.moveDirection == MoveDirection.Down && dropIndex < 4) {
								// Attempt to choose neighbor on left side.
								int prevIndex = GetPrevCrystalDropButtonIndex(dropIndex + 5);
								// Down mirrors Up: both searches start at dropIndex + 4, the item
								// directly below, scanning leftwards then rightwards and rejecting
								// hits in the top row. Example: from 1, index 5 is tried, then 4;
								// if neither is enabled, 6 then 7. Down from the lower row does
								// nothing.
								if (prevIndex >= 0 && !IsSameCrystalDropRow(prevIndex, dropIndex)) {
									FocusCrystalDropButton(prevIndex);
								}
								else {
									// Attempt to choose neighbor on right side.
									int nextIndex = GetNextCrystalDropButtonIndex(dropIndex + 3);
									if (nextIndex >= 0 && !IsSameCrystalDropRow(nextIndex, dropIndex)) {
										FocusCrystalDropButton(nextIndex);
									}
								}
							}
						}
					}
				}
			}
		}
		base.ProcessEvent(e);
	}
	
	/// <summary>
	/// Returns the child position in the drop container, the index the row arithmetic uses;
	/// children without a CrystalDropButton are skipped but still counted.
	/// </summary>
	private int GetValidCrystalDropButtonIndex(GameObject o) {
		Transform grid = view.crystalDropContainer.transform;
		for (int i = 0; i < grid.childCount; i++) {
			Transform child = grid.GetChild(i);
			CrystalDropButton button = child.GetComponent<CrystalDropButton>();
			if (button != null && IsEnabled(button) && button.button.gameObject == o) {
				return i;
			}
		}
		return -1;
	}
	
	#endregion
	
	#region Slot Buttons
	
	/// <summary>
	/// Returns the first enabled slot marked as selected, or -1.
	/// </summary>
	private int GetHighlightedSlotButtonIndex() {
		for (int i = 0; i < view.slotButtons.Length; i++) {
			CrystalButton button = view.slotButtons[i];
			if (IsEnabled(button) && button.isSelected) {
				return i;
			}
		}
		return -1;
	}
	
	private int GetSlotButtonIndex(GameObject o) {
		for (int i = 0; i < view.slotButtons.Length; i++) {
			CrystalButton button = view.slotButtons[i];
			if (o == button.button.gameObject && IsEnabled(button)) {
				return i;
			}
		}
		return -1;
	}
	
	/// <summary>
	/// Scans upwards from index + 1 for an enabled slot, so -1 means from the start; returns -1
	/// when none is found.
	/// </summary>
	private int GetNextSlotButtonIndex(int index) {
		for (int i = index+1; i < view.slotButtons.Length; i++) {
			CrystalButton button = view.slotButtons[i];
			if (IsEnabled(button)) {
				return i;
			}
		}
		return -1;
	}
	
	/// <summary>
	/// Scans downwards from index - 1, so index may be at most the slot count; returns -1 when none
	/// is found.
	/// </summary>
	private int GetPrevSlotButtonIndex(int index) {
		for (int i = index-1; i >= 0; i--) {
			CrystalButton button = view.slotButtons[i];
			if (IsEnabled(button)) {
				return i;
			}
		}
		return -1;
	}
	
	#endregion
	#region Crystal Drop Buttons
	
	// Focus crystal drop button.
	private bool FocusFirstDropItem() {
		// Returns false and leaves focus unchanged when no drop item is enabled.
		int firstItemIndex = GetNextCrystalDropButtonIndex(-1);
		if (firstItemIndex >= 0) {
			CrystalDropButton firstDropButton = GetCrystalDropButton(firstItemIndex);
			SetFocusOn(firstDropButton.button);
			return true;
		}
		return false;
	}
	
	private int GetNextCrystalDropButtonIndex(int index) {
		// Same scan as the slot version but over the drop container's children; -1 starts from the
		// first child.
		for (int i = index + 1; i < view.crystalDropContainer.transform.childCount; i++) {
			Transform child = view.crystalDropContainer.transform.GetChild(i);
			CrystalDropButton button = child.GetComponent<CrystalDropButton>();
			if (button != null && IsEnabled(button)) {
				return i;
			}
		}
		return -1;
	}
	
	private int GetPrevCrystalDropButtonIndex(int index) {
		index = Mathf.Min(index, view.crystalDropContainer.transform.childCount); // Allow range to exceed because of incrementing/decrementing functions in caller.
		for (int i = index - 1; i >= 0; i--) {
			Transform child = view.crystalDropContainer.transform.GetChild(i);
			CrystalDropButton button = child.GetComponent<CrystalDropButton>();
			if (button != null && IsEnabled(button)) {
				return i;
			}
		}
		return -1;
	}
	
	private CrystalDropButton GetCrystalDropButton(int index) {
		return view.crystalDropContainer.transform.GetChild(index).GetComponent<CrystalDropButton>();
	}
	
	private bool IsSameCrystalDropRow(int index1, int index2) {
		// Rows are four wide: indices 0 to 3 are row 0 and 4 to 7 row 1, so 3 and 4 count as
		// different rows.
		return index1 / 4 == index2 / 4;
	}
	
	private void FocusCrystalDropButton(int index) {
		CrystalDropButton prevButton = GetCrystalDropButton(index);
		SetFocusOn(prevButton.button);
	}
	
	#endregion
}
