/// <summary>
/// The game camera's namespace, which the camera effects import; the camera types themselves are
/// global.
/// </summary>
namespace GameCamera
{
}
