/// <summary>
/// The kind of value a stat modifier carries.
/// </summary>
public enum StatType
{
	Float,
	Int,
}
