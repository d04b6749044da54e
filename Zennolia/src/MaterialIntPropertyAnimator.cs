/*
 * Keeps the value in a field and writes each set through to the material that GetMaterial finds
 * for this object's slot index.
 */
using UnityEngine;

/// <summary>
/// Sets an int property of a body material.
/// </summary>
public class MaterialIntPropertyAnimator : MonoBehaviour, IAnimatedShaderProperty
{
	public string propertyName;
	public int materialIndex;

	private int _value;

	public ShaderPropertyTypes propertyType
	{
		get { return ShaderPropertyTypes.Int; }
	}

	public int intVal
	{
		get { return _value; }
		set
		{
			_value = value;
			Material material = MaterialPropertyAnimator.GetMaterial(gameObject, materialIndex);
			if (material) material.SetInt(propertyName, value);
		}
	}

	public void InitializeProperty()
	{
		Material material = MaterialPropertyAnimator.GetMaterial(gameObject, materialIndex);
		// Without a material for the slot, the cached value keeps whatever it held before.
		if (material) _value = material.GetInt(propertyName);
	}
}
