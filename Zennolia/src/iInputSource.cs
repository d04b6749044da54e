using UnityEngine;

/// <summary>
/// A source of input that PlayerInputManager binds to an action: button edges, held state and
/// the axis value and velocity.
/// </summary>
public interface iInputSource
{
	bool isTriggered { get; }
	bool isReleased { get; }
	bool isActive { get; }
	float value { get; }
	Vector2 velocity { get; }
	InputDeviceType inputDevice { get; }
	InputArchtypeControl controlID { get; }
}
