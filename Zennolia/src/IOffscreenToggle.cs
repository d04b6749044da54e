/// <summary>
/// A component that sleeps while its object is far offscreen.
/// </summary>
public interface IOffscreenToggle
{
	void ToggleTrackableObjectActive(bool active);
}
