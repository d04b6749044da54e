/// <summary>
/// Picks one of two moments for a trigger event: entering or exiting.
/// </summary>
public enum TriggerEventType
{
	OnEnter,
	OnExit
}
