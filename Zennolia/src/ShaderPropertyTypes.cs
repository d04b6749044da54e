/// <summary>
/// Names four kinds of shader property value, in declared order.
/// </summary>
public enum ShaderPropertyTypes
{
	Color,
	Int,
	Float,
	Vector
}
