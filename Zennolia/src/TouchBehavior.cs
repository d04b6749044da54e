/// <summary>
/// The gesture a touch action element waits for before its action fires.
/// </summary>
public enum TouchBehavior
{
	Normal,
	Flick,
	Slide,
	SlideToggle,
	AntiSlide,
	DoubleTap,
	DoubleTapToggle,
	Hold
}
