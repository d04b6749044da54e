/// <summary>
/// One animated property of a body material (a colour, a float, an int or a vector).
/// </summary>
public interface IAnimatedShaderProperty
{
	ShaderPropertyTypes propertyType { get; }

	/// <summary>
	/// Reads the property's starting value from the material now in use.
	/// </summary>
	void InitializeProperty();
}
