/*
 * Moves controller and keyboard focus around the cross-device selection popup's four buttons. When
 * selection lands on one of those buttons it is kept there, and any other selection sends focus
 * back to the help button. Cancel jumps straight to the close button. Otherwise up and down move
 * between the help button and the two choice buttons, and left and right move between the device
 * and cloud buttons, before the base class gets the event.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class CrossDeviceSelectionFocusManager : FocusManager
{
	public CrossDeviceSelectionView crossDeviceView;
	
	protected override void HandleSelectionChanged(GameObject o)
	{
		if (o == crossDeviceView.chooseCloudButton.gameObject ||
		    o == crossDeviceView.chooseDeviceButton.gameObject ||
		    o == crossDeviceView.helpButton.gameObject ||
		    o == crossDeviceView.closeButton.gameObject)
		{
			SetFocusOn(o);
		}
		else
			BecameActive();
	}
	
	public override void BecameActive(bool wasPoppedTo = false)
	{
		SetFocusOn(crossDeviceView.helpButton);
	}
	
	public override void ProcessEvent(FocusManagerEvent e)
	{
		if (e.cancelPressed)
		{
			ShortcutToCloseButton(crossDeviceView.closeButton);
			return;
		}
		
		// Every check below compares against this value, taken before any move, so the checks
		// never chain within one event. For example, Down from help lands on the cloud button and
		// stops there.
		var current = EnsureValidSelection();
		
		if (current == null)
			return;

		if (current == crossDeviceView.helpButton.gameObject && e.moveDirection == MoveDirection.Down)
		{
			SetFocusOn(crossDeviceView.chooseCloudButton);
		}

		if (current == crossDeviceView.chooseCloudButton.gameObject)
		{
			if (e.moveDirection == MoveDirection.Up)
				SetFocusOn(crossDeviceView.helpButton);

			if (e.moveDirection == MoveDirection.Left)
				SetFocusOn(crossDeviceView.chooseDeviceButton);
		}

		if (current == crossDeviceView.chooseDeviceButton.gameObject)
		{
			if (e.moveDirection == MoveDirection.Up)
				SetFocusOn(crossDeviceView.helpButton);

			if (e.moveDirection == MoveDirection.Right)
				SetFocusOn(crossDeviceView.chooseCloudButton);
		}
		
		base.ProcessEvent(e);
	}
}
