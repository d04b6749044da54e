/*
 * Keeps focus on the mission-complete popup's OK button, restoring it after every selection change
 * and on activation, and passes events to the base manager only while a selection exists.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Zennolia;

public class MissionCompleteFocusManager : FocusManager {
	public MissionCompleteView missionCompleteView;

	protected override void HandleSelectionChanged(GameObject o) {
		SetFocusOn(missionCompleteView.okButton);
	}

	public override void BecameActive(bool wasPoppedTo) {
		SetFocusOn(missionCompleteView.okButton);
	}

	public override void ProcessEvent(FocusManagerEvent e) {
		GameObject selection = EnsureValidSelection();

		if (selection == null) {
			return;
		}

		base.ProcessEvent(e);
	}
}
