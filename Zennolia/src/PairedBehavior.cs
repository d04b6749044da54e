/// <summary>
/// How a paired touch element's state gates the action of the element it is paired with.
/// </summary>
public enum PairedBehavior
{
	Triggered,
	PressTriggered,
	Released,
	Active,
	Inactive
}
