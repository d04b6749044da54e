/// <summary>
/// Named input actions: camera rotation, camera panning, and a null action.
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
