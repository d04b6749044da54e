/*
 * Caches a Vector4 and writes each assignment to vecVal through to the material GetMaterial finds
 * for this slot; reading vecVal never touches the material.
 */
using UnityEngine;

/// <summary>
/// Sets a vector property of a body material.
/// </summary>
public class MaterialVectorPropertyAnimator : MonoBehaviour, IAnimatedShaderProperty
{
	public string propertyName;
	public int materialIndex;

	private Vector4 _value;

	public ShaderPropertyTypes propertyType
	{
		get { return ShaderPropertyTypes.Vector; }
	}

	public Vector4 vecVal
	{
		get { return _value; }
		set
		{
			_value = value;
			Material material = MaterialPropertyAnimator.GetMaterial(gameObject, materialIndex);
			if (material) material.SetVector(propertyName, value);
		}
	}

	public void InitializeProperty()
	{
		Material material = MaterialPropertyAnimator.GetMaterial(gameObject, materialIndex);
		// If no animator covers the slot, the cached value is left unchanged.
		if (material) _value = material.GetVector(propertyName);
	}
}
