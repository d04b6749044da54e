using UnityEngine.EventSystems;

/// <summary>
/// One gamepad or keyboard input for the active FocusManager: a move, a submit or a cancel.
/// </summary>
public class FocusManagerEvent
{
	public MoveDirection moveDirection = MoveDirection.None;
	public bool submitPressed;
	public bool cancelPressed;
}
