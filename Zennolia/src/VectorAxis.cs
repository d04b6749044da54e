/// <summary>
/// An axis; ToVector3 places a Vector2 in the plane across it.
/// </summary>
public enum VectorAxis
{
	X,
	Y,
	Z
}
