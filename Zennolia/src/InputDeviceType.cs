/// <summary>
/// The kinds of input device, including a touchscreen combined with a gamepad.
/// </summary>
public enum InputDeviceType
{
	KeyboardAndMouse,
	Touchscreen,
	GamepadTouchscreen,
	Gamepad
}
