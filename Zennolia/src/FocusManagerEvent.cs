using UnityEngine.EventSystems;

/// <summary>
/// One gamepad or keyboard input for the active FocusManager: a move, a submit or a cancel.
/// </summary>
public class FocusManagerEvent
{
	public MoveDirection moveDirection = MoveDirection.None;
	public bool submitPressed;
	public bool cancelPressed;
	/// <summary>
	/// The scroll input, in fractions of a scroll view's range; positive scrolls up.
	/// </summary>
	public float scroll;
}
