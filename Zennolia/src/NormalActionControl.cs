/*
 * Presents a TouchControl as an input source. Triggered, released and active map to button down,
 * up and held; value maps to axis 0 and velocity to the 2D axis. It always reports the touchscreen
 * gamepad device and no archetype control.
 */
using System;
using UnityEngine;

[Serializable]
public class NormalActionControl : TouchControl, iInputSource
{
	public NormalActionControl(TouchControlType controlType) : base(controlType)
    {
    }

	public NormalActionControl(TouchControlType controlType, int primaryAxis, bool invert) : base(controlType, primaryAxis, invert)
    {
    }
	
	public virtual bool isTriggered { get{ return GetButtonDown(); } }
	public virtual bool isReleased { get{ return GetButtonUp(); } }
	public virtual bool isActive { get{ return GetButton(); } }
	
	public virtual float value { get { return GetAxis(0); } }
	public virtual Vector2 velocity { get{ return GetAxis2(); } }
	
	public InputDeviceType inputDevice { get{ return InputDeviceType.GamepadTouchscreen; } }
	public InputArchtypeControl controlID { get{ return InputArchtypeControl.noInput; } }
}
