/*
 * Gesture that triggers once when, within _behaviorDuration seconds of touch start, both the axis
 * change from the start and the current normalized axes exceed 0.9 in magnitude. _flicked stays
 * set until the touch ends, so one touch flicks at most once.
 */
using System;
using UnityEngine;

[Serializable]
public class FlickControl : BaseGestureControl
{
	bool _flicked;
    int _flickFrame;

    public FlickControl(TouchControlType controlType) : base(controlType)
    {
    }

    public FlickControl(TouchControlType controlType, int primaryAxis, bool invert, float behaviorDuration) : base(controlType, primaryAxis, invert, behaviorDuration)
    {
    }
	
	public override void Update()
	{
		base.Update();
		
        if (hasTouch && !_flicked && Flicked())
        {
            _flicked = true;
            // The frame stamp lets isTriggered be true only on the detection frame.
            _flickFrame = Time.frameCount;
        }else if(!hasTouch && _flicked)
        {
            _flicked = false;
        }
	}
	
	protected bool Flicked()
    {
        if (Time.realtimeSinceStartup - _timeOfTouchBegin < _behaviorDuration)
        {
			float _deltaMagnitude = GetAxisDeltaFromStart().magnitude;
            if(_deltaMagnitude > 0.9f && _normalAxes.magnitude > 0.9f)
            {
                return true;
            }
        }

        return false;
    }
	
	//iinputSource interface - return true exactly once after controls flicked
	public override bool isTriggered { get { return _flicked && _flickFrame == Time.frameCount; } }
	/// <summary>
	/// Stays active after a flick for as long as the button is held.
	/// </summary>
	public override bool isActive { get { return _flicked && GetButton(); } }
}
