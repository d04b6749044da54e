/// <summary>
/// Add modifiers are summed onto the base value; Multiply modifiers then scale the sum.
/// </summary>
public enum StatModifierType
{
	Add,
	Multiply,
}
