/// <summary>
/// Gets the string animation events it registered for with a BodyAnimationSequencer.
/// </summary>
public interface IAnimationStringEventKeyReceiver
{
	void AnimationEventPassthrough(string eventKey);
}
