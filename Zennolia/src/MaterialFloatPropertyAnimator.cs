using UnityEngine;

/// <summary>
/// Moves a float property of a body material to a target value over a time.
/// </summary>
public class MaterialFloatPropertyAnimator : MonoBehaviour, IAnimatedShaderProperty
{
	public string propertyName;
	public int materialIndex;
	public float originalFloatVal;

	private float _startValue;
	private float _targetValue;
	private float _currentValue;
	private float _lerpDuration;
	private float _lerpTime;

	public ShaderPropertyTypes propertyType
	{
		get { return ShaderPropertyTypes.Float; }
	}

	public float currentValue
	{
		get { return _currentValue; }
	}

	public void InitializeProperty()
	{
		Material material = MaterialPropertyAnimator.GetMaterial(gameObject, materialIndex);
		originalFloatVal = material ? material.GetFloat(propertyName) : originalFloatVal;
		_currentValue = _startValue = _targetValue = originalFloatVal;
		_lerpTime = _lerpDuration = 0f;
	}

	/// <summary>
	/// A duration of 0 sets the value at once.
	/// </summary>
	public void SetTargetValue(float value, float duration)
	{
		_startValue = _currentValue;
		_targetValue = value;
		_lerpDuration = duration;
		_lerpTime = 0f;
		if (duration <= 0f) Apply(value);
	}

	/// <summary>
	/// Sets the value at once, ending any change under way.
	/// </summary>
	public void SetFloat(float value)
	{
		SetTargetValue(value, 0f);
	}

	private void Update()
	{
		if (_lerpTime >= _lerpDuration) return;
		_lerpTime += Time.deltaTime;
		Apply(Mathf.Lerp(_startValue, _targetValue, Mathf.Clamp01(_lerpTime / _lerpDuration)));
	}

	private void Apply(float value)
	{
		_currentValue = value;
		Material material = MaterialPropertyAnimator.GetMaterial(gameObject, materialIndex);
		if (material) material.SetFloat(propertyName, value);
	}
}
