/// <summary>
/// Gets the animation events an AnimationEventHandler receives.
/// </summary>
public interface IAnimationEventReceiver
{
	void AnimationCompletePassthrough();
	void AnimationEventPassthrough(int eventKey);
	void AnimationEventPassthrough(float eventKey);
	void AnimationEventPassthrough(string eventKey);
}
