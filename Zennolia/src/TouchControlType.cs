/// <summary>
/// The shape of a touch control: a button or slider reads its axes across its rectangle (0..1),
/// a joystick reads them from its centre (-1..1).
/// </summary>
public enum TouchControlType
{
	Button,
	Joystick
}
