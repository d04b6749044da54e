/*
 * Maps directional presses to focus changes across the mission launch screen: the launch, map and
 * enemy-upgrades buttons, a grid of enemy unit buttons three per row, crystal drop buttons grouped
 * four per row, and the boost and bolt-on toggle lists. ProcessEvent works out which group holds
 * the current selection through the Get...Index lookups, which scan the view's containers on each
 * call and return -1 when nothing matches. It then picks a neighbour and passes it to SetFocusOn.
 * HandleSelectionChanged and BecameActive keep only selections those lookups recognise and
 * otherwise fall back to the launch button.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using Zennolia;

/*
 * Controls how a user can move around the Mission Launch view using button Presses.
 */
public class MissionLaunchViewFocusManager : FocusManager {
	/// <summary>
	/// View whose buttons and container transforms are dereferenced on every call, so it has to be
	/// assigned before any focus event arrives.
	/// </summary>
	public MissionLaunchView launchView;
	
	/// <summary>
	/// Keeps a newly selected object in focus only if it belongs to one of the navigable groups;
	/// the enemy-upgrades button counts only while enabled, and anything else resets focus to the
	/// launch button through BecameActive(false).
	/// </summary>
	protected override void HandleSelectionChanged (GameObject o) {
		if (o == launchView.launchButton.gameObject){
			SetFocusOn(o);
		} else if (o == launchView.mapButton.gameObject) {
			SetFocusOn(o);
		} else if (o == launchView.enemyUpgradesButton.gameObject && IsEnabled(launchView.enemyUpgradesButton)) {
			SetFocusOn(o);
		} else if (GetSelectedEnemyIndex(o, launchView.GetEnemyUnitButtons()) >= 0) {
			SetFocusOn(o);
		} else if (GetCystalDropButtonIndex(o) >= 0) {
			SetFocusOn(o);
		} else if (GetBoltOnIndex(o) >= 0 || GetBoostIndex(o) >= 0) {
			SetFocusOn(o);
		} else {
			BecameActive(false);
		}
	}

	/// <summary>
	/// When popped back to, re-runs the selection check on the previous selection so that an
	/// unrecognised one falls back to the launch button; on a fresh activation focus starts on the
	/// launch button.
	/// </summary>
	public override void BecameActive(bool wasPoppedTo) {
		if (wasPoppedTo)
		{
			HandleSelectionChanged(_lastSelection);
		}
		else
		{
			SetFocusOn(launchView.launchButton);
		}
	}

	public override void ProcessEvent (FocusManagerEvent e) {
		// Cancel goes to the map-button shortcut and returns before base processing.
		if (e.cancelPressed){
			ShortcutToCloseButton(launchView.mapButton);
			
			return;
		}
		
		// With no usable selection the method returns without calling the base.
		GameObject oldSelection = EnsureValidSelection();
		if (oldSelection == null){
			return;
		}

		List<EnemyUnitButton> buttons = launchView.GetEnemyUnitButtons();
		// Counts up to the last active enemy button, so Mathf.Min(2, numEnemyUnits - 1) below
		// picks the right end of the top row: with 2 units it gives index 1, and with 5 units it
		// gives 2.
		int numEnemyUnits = GetNumEnemyUnits(buttons);
		if (oldSelection == launchView.launchButton.gameObject){
			if (e.moveDirection == MoveDirection.Left){
				SetFocusOn(launchView.mapButton);
			} else if (e.moveDirection == MoveDirection.Right) {
				FocusOnBottomBoostRow();
			} else if (e.moveDirection == MoveDirection.Up) {
				HandleUpFromBottomButtons();
			}
		} else if (oldSelection == launchView.mapButton.gameObject){
			if (e.moveDirection == MoveDirection.Right){
				SetFocusOn(launchView.launchButton);
			} else if (e.moveDirection == MoveDirection.Left){
				SetFocusOn(buttons[Mathf.Min(2, numEnemyUnits - 1)].GetButton());
			} else if (e.moveDirection == MoveDirection.Up) {
				HandleUpFromBottomButtons();
			}
		} else if (oldSelection == launchView.enemyUpgradesButton.gameObject){
			if (e.moveDirection == MoveDirection.Down){
				SetFocusOn(launchView.launchButton);
			} else if (e.moveDirection == MoveDirection.Left){
				SetFocusOn(buttons[Mathf.Min(2, numEnemyUnits - 1)].GetButton());
			} else if (e.moveDirection == MoveDirection.Up){
				FocusOnBottomBoostRow();
			} else if (e.moveDirection == MoveDirection.Right){
				// Right from enemy upgrades goes to the second boost toggle.
				SetFocusOn(launchView.boostListRoot.GetChild(1).GetComponent<ConsumableItemToggle>().button);
			}
		} else {
			// The remaining groups are tried in the order enemy grid, crystal drops, boosts,
			// bolt-ons; isHandled stops the later lookups once one matches.
			bool isHandled = false;
			int selectedEnemyIndex = GetSelectedEnemyIndex(oldSelection, buttons);
			if (selectedEnemyIndex >= 0){
				isHandled = true;
				if (e.moveDirection == MoveDirection.Down){
					// Enemy buttons form rows of three, so Down from the top row moves to the same
					// column below, clamped to the last unit; for example, index 1 with 5 units
					// goes to 4.
					if (selectedEnemyIndex <= 2 && numEnemyUnits > 3){
						SetFocusOn(buttons[Mathf.Min(selectedEnemyIndex + 3, numEnemyUnits - 1)].GetButton());
					}
				} else if (e.moveDirection == MoveDirection.Up){
					if (selectedEnemyIndex > 2){
						SetFocusOn(buttons[selectedEnemyIndex - 3].GetButton());
					} else {
						FocusFirstDropItem();
					}
				} else if (e.moveDirection == MoveDirection.Left){
					if (selectedEnemyIndex % 3 != 0){
						SetFocusOn(buttons[selectedEnemyIndex - 1].GetButton());
					}
				} else if (e.moveDirection == MoveDirection.Right){
					// Indices 2 and 5 end a row, and a missing right neighbour also ends it; in
					// those cases Right moves to the map button.
					if ((selectedEnemyIndex != 2) && (selectedEnemyIndex != 5) && (selectedEnemyIndex + 1 < numEnemyUnits)){
						SetFocusOn(buttons[selectedEnemyIndex + 1].GetButton());
					} else {
						SetFocusOn(launchView.mapButton);
					}
				}
			}
			if (!isHandled){
				int crystalDropButtonIndex = GetCystalDropButtonIndex(oldSelection);
				if (crystalDropButtonIndex >= 0){
					isHandled = true;
					if (e.moveDirection == MoveDirection.Left){
						// Left and Right stay within the same row of four, skipping disabled
						// crystal buttons; leaving the row goes to the enemy grid on the left or
						// to the first boost toggle on the right.
						int target =  GetPrevCrystalDropButtonIndex(crystalDropButtonIndex);
						if (target >= 0 && IsSameCrystalDropRow(target, crystalDropButtonIndex)){
							FocusCrystalDropButton(target);
						} else {
							SetFocusOn(buttons[Mathf.Min(2, numEnemyUnits-1)].GetButton());
						}
					} else if (e.moveDirection == MoveDirection.Right){
						int target =  GetNextCrystalDropButtonIndex(crystalDropButtonIndex);
						if (target >= 0 && IsSameCrystalDropRow(target, crystalDropButtonIndex)) {
							FocusCrystalDropButton(target);
						} else {
							SetFocusOn(launchView.boostListRoot.GetChild(0).GetComponent<ConsumableItemToggle>().button);
						}
					} else if (e.moveDirection == MoveDirection.Up){
						// Up from index 4 or higher first searches forward from index - 4 for an
						// enabled button outside this row, then backward from index - 4. For
						// example, from 6 it accepts index 2 or 3 if either is enabled, and
						// otherwise takes the first enabled one from 2 down to 0.
						if (crystalDropButtonIndex >= 4){
							int secondRowTarget = GetNextCrystalDropButtonIndex (crystalDropButtonIndex - 5);
							if (secondRowTarget >= 0 && !IsSameCrystalDropRow(secondRowTarget, crystalDropButtonIndex)) {
								FocusCrystalDropButton(secondRowTarget);
							} else {
								int thirdRowTarget = GetPrevCrystalDropButtonIndex(crystalDropButtonIndex - 3);
								if (thirdRowTarget >= 0 && !IsSameCrystalDropRow(thirdRowTarget, crystalDropButtonIndex)){
									FocusCrystalDropButton(thirdRowTarget);
								}
							}
						}
					} else if (e.moveDirection == MoveDirection.Down){
						// Down from the first row mirrors Up: it searches backward from index + 4,
						// then forward from index + 4. If neither search finds an enabled button
						// outside the row, focus leaves the crystal buttons, as it always does
						// from later rows.
						if (crystalDropButtonIndex < 4){
							int secondRowTarget = GetPrevCrystalDropButtonIndex(crystalDropButtonIndex + 5);
							if (secondRowTarget >= 0 && !IsSameCrystalDropRow(secondRowTarget, crystalDropButtonIndex)) {
								FocusCrystalDropButton(secondRowTarget);
							} else {
								int firstRowTarget = GetNextCrystalDropButtonIndex(crystalDropButtonIndex + 3);
								if (firstRowTarget >= 0 && !IsSameCrystalDropRow(firstRowTarget, crystalDropButtonIndex)) {
									FocusCrystalDropButton(firstRowTarget);
								} else {
									FocusBelowCrystalDropButtons();
								}
							}
						} else {
							FocusBelowCrystalDropButtons();
						}
					}
				}
			}		
			if (!isHandled){
				int boostButtonIndex = GetBoostIndex(oldSelection);
				if (boostButtonIndex >= 0){
					isHandled = true;
					// Boost Left leaves the list through FocusLeftOfBoosts, and Right goes to the
					// bolt-on at the same index; Down is allowed only from index 0.
					if (e.moveDirection == MoveDirection.Left){
						FocusLeftOfBoosts(boostButtonIndex);
					} else if (e.moveDirection == MoveDirection.Right){
						FocusBoltOn(boostButtonIndex);
					} else if (e.moveDirection == MoveDirection.Up){
						if (boostButtonIndex > 0){
							FocusBoost(boostButtonIndex - 1);
						}
					} else if (e.moveDirection == MoveDirection.Down && boostButtonIndex == 0){
						FocusBoost (boostButtonIndex + 1);	
					}				
				}
			}		
			if (!isHandled){
				int boltOnIndex = GetBoltOnIndex(oldSelection);
				if (boltOnIndex >= 0){
					isHandled = true;
					if (e.moveDirection == MoveDirection.Left){
						// Left from bolt-on 2 takes the same exit as FocusLeftOfBoosts(2), while
						// bolt-ons 0 and 1 go to the boost at the same index; Down stops at index
						// 2.
						if (boltOnIndex == 2){
							FocusLeftOfBoosts(2);
						}else {
							FocusBoost(boltOnIndex);
						}
					} else if (e.moveDirection == MoveDirection.Up){
						if (boltOnIndex > 0){
							FocusBoltOn (boltOnIndex - 1);
						}
					} else if (e.moveDirection == MoveDirection.Down && boltOnIndex <= 1){
						FocusBoltOn (boltOnIndex + 1);
					}
				}
			}		
		}
		
		// Base processing runs after every move that got past the early returns, whether or not a
		// group handled it.
		base.ProcessEvent(e);
	}

	/// <summary>
	/// Index 0 prefers the last enabled crystal drop button; when there is none, it recurses with 1
	/// to use the enemy-upgrades-or-launch fallback that serves all higher indices.
	/// </summary>
	private void FocusLeftOfBoosts (int index){
		if (index == 0) {
			bool didFocus = FocusLastDropItem();
			if (!didFocus){
				FocusLeftOfBoosts(1);
			}
		} else if (index > 0){
			if (IsEnabled(launchView.enemyUpgradesButton)){
				SetFocusOn(launchView.enemyUpgradesButton);
			} else {
				SetFocusOn(launchView.launchButton);
			}
		}

	}

	private void FocusBelowCrystalDropButtons (){
		if (IsEnabled(launchView.enemyUpgradesButton)){
			SetFocusOn(launchView.enemyUpgradesButton);
		} else {
			SetFocusOn(launchView.launchButton);
		}
	}

	/// <summary>
	/// Focuses the last bolt-on toggle and does nothing if the list is empty or its last child has
	/// no toggle.
	/// </summary>
	private void FocusOnBottomBoostRow (){
		int numBoltons = launchView.boltonListRoot.childCount;
		if (numBoltons > 0){
			Transform t = launchView.boltonListRoot.GetChild(numBoltons-1);
			ConsumableItemToggle boostToggle = t.GetComponent<ConsumableItemToggle>();
			if (boostToggle != null){
				SetFocusOn(boostToggle.button);
			}
		}
	}

	/// <summary>
	/// Up from launch or map goes to enemy upgrades when it is enabled, else to the last enabled
	/// crystal drop button; focus stays put if there is none.
	/// </summary>
	private void HandleUpFromBottomButtons(){
		if (IsEnabled(launchView.enemyUpgradesButton)){
			SetFocusOn(launchView.enemyUpgradesButton);
		} else {
			FocusLastDropItem ();
		}
	}

	private bool FocusLastDropItem(){
		// GetPrevCrystalDropButtonIndex clamps 1000 to the child count, so the backward search
		// starts from the last crystal child.
		int index = GetPrevCrystalDropButtonIndex(1000);
		if (index >= 0){
			CrystalDropButton button = GetCrystalDropButton(index);
			SetFocusOn(button.button);
			return true;
		}
		return false;
	}
	
	private bool FocusFirstDropItem(){
		// -1 makes the forward search start at child 0.
		int index = GetNextCrystalDropButtonIndex(-1);
		if (index >= 0){
			CrystalDropButton button = GetCrystalDropButton(index);
			SetFocusOn(button.button);
			return true;
		}
		return false;
	}
	
	
	
	private void FocusBoost(int index){
		// Indices come from the boost lookups or their neighbours; the child must carry a
		// ConsumableItemToggle for the button access to work.
		Transform t = launchView.boostListRoot.GetChild(index);
		ConsumableItemToggle boostToggle = t.GetComponent<ConsumableItemToggle>();
		SetFocusOn(boostToggle.button);
	}
	
	
	private void FocusBoltOn(int index){
		Transform t = launchView.boltonListRoot.GetChild(index);
		ConsumableItemToggle boostToggle = t.GetComponent<ConsumableItemToggle>();
		SetFocusOn(boostToggle.button);
	}
	
	private void FocusCrystalDropButton(int index) {
		CrystalDropButton button = GetCrystalDropButton(index);
		SetFocusOn(button.button);
	}
	
	
	/// <summary>
	/// Position of o among the bolt-on children, where children without a toggle still count toward
	/// the index; -1 if o is absent.
	/// </summary>
	private int GetBoltOnIndex(GameObject o){
		for (int i = 0; i < launchView.boltonListRoot.childCount; i++){
			Transform t = launchView.boltonListRoot.GetChild(i);
			ConsumableItemToggle toggle = t.GetComponent<ConsumableItemToggle>();
			if (toggle != null){
				if (toggle.button.gameObject == o){
					return i;
				}
			}
		}
		return -1;
	}
	
	private int GetBoostIndex(GameObject o){
		// The bound childCount-1 leaves the last boost child out of the search, so its button
		// yields -1 here.
		for (int i = 0; i < launchView.boostListRoot.childCount-1; i++){
			Transform t = launchView.boostListRoot.GetChild(i);
			ConsumableItemToggle toggle = t.GetComponent<ConsumableItemToggle>();
			if (toggle != null){
				if (toggle.button.gameObject == o){
					return i;
				}
			}
		}
		return -1;
	}
	
	/// <summary>
	/// Only enabled crystal buttons match, so the button of a disabled one returns -1 even though
	/// it sits in the container.
	/// </summary>
	private int GetCystalDropButtonIndex(GameObject o){
		for (int i = 0; i < launchView.crystalDropContainer.transform.childCount; i++){
			Transform t = launchView.crystalDropContainer.transform.GetChild(i);
			CrystalDropButton button = t.GetComponent<CrystalDropButton>();
			if (button != null && IsEnabled(button)){
				if (o == button.button.gameObject){
					return i;
				}
			}
		}
		return -1;
	}
	
	private CrystalDropButton GetCrystalDropButton(int index){
		return launchView.crystalDropContainer.transform.GetChild(index).GetComponent<CrystalDropButton>();
	}
	
	private bool IsSameCrystalDropRow(int index1, int index2){
		// Rows are four children wide by index: 0-3, 4-7, 8-11.
		return (index1/4 == index2/4);
	}

	/// <summary>
	/// Scans forward from index + 1 for the first enabled crystal button and returns -1 if there is
	/// none.
	/// </summary>
	private int GetNextCrystalDropButtonIndex(int index){
		for (int i = index + 1; i < launchView.crystalDropContainer.transform.childCount; i++){
			Transform t = launchView.crystalDropContainer.transform.GetChild(i);
			CrystalDropButton button = t.GetComponent<CrystalDropButton>();
			if (button != null && IsEnabled(button)){
				return i;
			}
		}
		return -1;
	}
	
	private int GetPrevCrystalDropButtonIndex(int index){
		// Clamping lets callers pass any large value to mean the end of the container.
		index = Mathf.Min(index, launchView.crystalDropContainer.transform.childCount);
		for (int i = index -1; i >= 0; i--){
			Transform t = launchView.crystalDropContainer.transform.GetChild(i);
			CrystalDropButton button = t.GetComponent<CrystalDropButton>();
			if (button != null && IsEnabled(button)){
				return i;
			}
		}
		return -1;
	}

	private int GetSelectedEnemyIndex(GameObject currentSelection, List<EnemyUnitButton> enemyUnitButtons){
		for (int i = 0; i < enemyUnitButtons.Count; i++){
			if (currentSelection == enemyUnitButtons[i].GetButton().gameObject){
				return i;
			}
		}
		
		return -1;
	}
	
	/// <summary>
	/// Returns one past the last active button rather than a count of active ones; for example,
	/// active flags on, off, on give 3.
	/// </summary>
	private int GetNumEnemyUnits(List<EnemyUnitButton> enemyUnitButtons){
		for (int i = enemyUnitButtons.Count - 1; i >= 0; i--){
			if (enemyUnitButtons[i].gameObject.activeInHierarchy){
				return i + 1;
			}
		}
		return 0;
	}
}
