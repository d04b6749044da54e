/*
 * Keeps focus pinned to the results OK button on every selection change and activation, and passes
 * events to the base handler only while a valid selection exists.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class DogfightResultFocusManager : FocusManager
{
	public Zennolia.DogfightResultsView dogfightResultsView;

	protected override void HandleSelectionChanged(GameObject o)
	{
		SetFocusOn(dogfightResultsView.okBtn);
	}
	
	public override void BecameActive(bool wasPoppedTo)
	{
		SetFocusOn(dogfightResultsView.okBtn);
	}
	
	public override void ProcessEvent(FocusManagerEvent e)
	{
		GameObject selectedObject = EnsureValidSelection();
		if (selectedObject == null)
		{
			return;
		}

		base.ProcessEvent(e);
	}
}
