/// <summary>
/// Kinds of pickup an object can give; health is the only one.
/// </summary>
public enum PickupType
{
	health
}
