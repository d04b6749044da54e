/// <summary>
/// Told when its tracked object comes onscreen (true) or goes offscreen (false).
/// </summary>
public interface IOffscreenToggle
{
	void ToggleTrackableObjectActive(bool active);
}
