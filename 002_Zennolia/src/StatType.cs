/// <summary>
/// How a stat value is read: Int values are rounded after modifiers are applied.
/// </summary>
public enum StatType
{
	Float,
	Int,
	Bool,
}
