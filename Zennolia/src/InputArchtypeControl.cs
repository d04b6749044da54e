/// <summary>
/// Hardware controls, named as the InControl control types they read.
/// </summary>
public enum InputArchtypeControl
{
	noInput,
	LeftStickX,
	LeftStickY,
	RightStickX,
	RightStickY,
	Action1,
	Action2,
	Action3,
	Action4,
	LeftBumper,
	RightBumper,
	LeftTrigger,
	RightTrigger,
	Start
}
