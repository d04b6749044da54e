using UnityEngine;

/// <summary>
/// Moves a color property of a body material to a target value over a time. colorVal is the
/// colour shown: a script may also write it directly, and it is applied at the end of the frame.
/// </summary>
public class MaterialColorPropertyAnimator : MonoBehaviour, IAnimatedShaderProperty
{
	public string propertyName;
	public int materialIndex;
	public Color originalColorVal;
	public Color colorVal;

	private Color _startValue;
	private Color _targetValue;
	private Color _currentValue;
	private float _lerpDuration;
	private float _lerpTime;

	public ShaderPropertyTypes propertyType
	{
		get { return ShaderPropertyTypes.Color; }
	}

	public Color currentValue
	{
		get { return _currentValue; }
	}

	public void InitializeProperty()
	{
		Material material = MaterialPropertyAnimator.GetMaterial(gameObject, materialIndex);
		originalColorVal = material ? material.GetColor(propertyName) : originalColorVal;
		_currentValue = _startValue = _targetValue = colorVal = originalColorVal;
		_lerpTime = _lerpDuration = 0f;
	}

	/// <summary>
	/// A duration of 0 sets the value at once.
	/// </summary>
	public void SetTargetValue(Color value, float duration)
	{
		_startValue = _currentValue;
		_targetValue = value;
		_lerpDuration = duration;
		_lerpTime = 0f;
		if (duration <= 0f) Apply(value);
	}

	/// <summary>
	/// Sets the colour at once, ending any change under way.
	/// </summary>
	public void SetColor(Color value)
	{
		SetTargetValue(value, 0f);
	}

	private void Update()
	{
		if (_lerpTime >= _lerpDuration) return;
		_lerpTime += Time.deltaTime;
		Apply(Color.Lerp(_startValue, _targetValue, Mathf.Clamp01(_lerpTime / _lerpDuration)));
	}

	private void LateUpdate()
	{
		if (colorVal != _currentValue) Apply(colorVal);
	}

	private void Apply(Color value)
	{
		_currentValue = colorVal = value;
		Material material = MaterialPropertyAnimator.GetMaterial(gameObject, materialIndex);
		if (material) material.SetColor(propertyName, value);
	}
}
