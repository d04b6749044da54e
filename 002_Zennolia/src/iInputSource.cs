using UnityEngine;

/// <summary>
/// One control's reading: a button's value or a stick's velocity.
/// </summary>
public interface iInputSource
{
	float value { get; }
	Vector2 velocity { get; }
	InputDeviceType inputDevice { get; }
}
