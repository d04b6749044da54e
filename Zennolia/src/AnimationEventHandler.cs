/*
 * Forwards animation callbacks to one optional receiver first and then to each receiver in a list,
 * in list order. Every event method does the same fan-out and differs only in the argument type;
 * AnimationEvent and AnimationIntEvent forward an int key the same way.
 */
using System.Collections.Generic;
using UnityEngine;

public class AnimationEventHandler : MonoBehaviour
{
	public void AnimationComplete()
	{
        // The single receiver is optional and is null-checked; an empty list adds no calls, so an
        // event with neither set is dropped silently.
        if (eventReceiver != null)
        {
            eventReceiver.AnimationCompletePassthrough();
        }

        foreach (IAnimationEventReceiver receiver in eventReceivers)
        {
            receiver.AnimationCompletePassthrough();
        }
	}

	/// <summary>
	/// Forwards the int overload of AnimationEventPassthrough, the same as AnimationIntEvent below.
	/// </summary>
	public void AnimationEvent(int eventKey)
	{
		if (this.eventReceiver != null)
		{
			this.eventReceiver.AnimationEventPassthrough(eventKey);
		}
		foreach (IAnimationEventReceiver animationEventReceiver in this.eventReceivers)
		{
			animationEventReceiver.AnimationEventPassthrough(eventKey);
		}
	}

	public void AnimationIntEvent(int eventKey)
	{
		if (this.eventReceiver != null)
		{
			this.eventReceiver.AnimationEventPassthrough(eventKey);
		}
		foreach (IAnimationEventReceiver animationEventReceiver in this.eventReceivers)
		{
			animationEventReceiver.AnimationEventPassthrough(eventKey);
		}
	}

	public void AnimationFloatEvent(float eventKey)
	{
		if (this.eventReceiver != null)
		{
			this.eventReceiver.AnimationEventPassthrough(eventKey);
		}
		foreach (IAnimationEventReceiver animationEventReceiver in this.eventReceivers)
		{
			animationEventReceiver.AnimationEventPassthrough(eventKey);
		}
	}

	public void AnimationStringEvent(string eventKey)
	{
		if (this.eventReceiver != null)
		{
			this.eventReceiver.AnimationEventPassthrough(eventKey);
		}
		foreach (IAnimationEventReceiver animationEventReceiver in this.eventReceivers)
		{
			animationEventReceiver.AnimationEventPassthrough(eventKey);
		}
	}

	/// <summary>
	/// Called before any list entry, so it always receives each event first.
	/// </summary>
	public IAnimationEventReceiver eventReceiver;

	/// <summary>
	/// Receivers are called in list order after the single receiver, once per event for each time
	/// they appear in the list.
	/// </summary>
	public List<IAnimationEventReceiver> eventReceivers = new List<IAnimationEventReceiver>();
}
