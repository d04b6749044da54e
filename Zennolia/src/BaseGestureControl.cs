/*
 * Base for touch gesture controls. It stores a behavior duration for subclasses and overrides
 * every input-source query to report nothing, so a gesture reports input only through what a
 * subclass overrides.
 */
using System;
using UnityEngine;

[Serializable]
public class BaseGestureControl : NormalActionControl
{
	/// <summary>
	/// Time window in seconds; FlickControl compares it against time since touch start.
	/// </summary>
	protected float _behaviorDuration;
	
    public BaseGestureControl(TouchControlType controlType) : base(controlType)
    {
    }

    public BaseGestureControl(TouchControlType controlType, int primaryAxis, bool invert, float behaviorDuration) : base(controlType, primaryAxis, invert)
    {
		_behaviorDuration = behaviorDuration;
    }

	//iInputSource interface methods
	public override bool isTriggered { get { return false; } }
	public override bool isReleased { get { return false; } }
	public override bool isActive { get { return false; } }
	public override float value { get { return 0; } }
	public override Vector2 velocity { get{ return Vector2.zero; } }
}
