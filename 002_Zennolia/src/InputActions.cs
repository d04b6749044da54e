/// <summary>
/// Game actions that input sources are bound to.
/// </summary>
public enum InputActions
{
	NullAction,
	Rotate,
	PanGameCamera,
	PanGameCameraUp,
	PanGameCameraDown,
	PanGameCameraLeft,
	PanGameCameraRight
}
