/// <summary>
/// Debug switches handed to a cell build or an animation controller.
/// </summary>
public class DebugToggles
{
}
