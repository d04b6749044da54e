using System;
using UnityEngine;

/// <summary>
/// A screen region that owns at most one touch. TouchInputManager hands it touches as they begin,
/// move and end; Update turns them into this frame's button edges and axes. Positions are in GUI
/// space (pixels, y down).
/// </summary>
[Serializable]
public class TouchControl
{
	public const int InvalidTouchId = -1;

	public Rect screenRect;
	public float DeadZone;
	public bool _multiTouchDisabled;
	public int primaryAxis;

	protected TouchControlType _controlType;
	protected bool _invert;
	protected bool _active = true;
	protected bool hasTouch;
	protected bool _beganOnPress;
	protected float _timeOfTouchBegin;
	protected Vector2 _normalAxes;
	protected Vector2 _inverseAxes;
	protected Vector2 _startAxes;

	int _touchId = InvalidTouchId;
	TouchPhase _touchPhase = TouchPhase.Ended;
	Vector2 _touchPosition;
	bool _beginPending, _endPending, _moved, _pendingBeganOnPress;
	bool _buttonDown, _buttonUp;

	public TouchControl(TouchControlType controlType) : this(controlType, 0, false)
	{
	}

	public TouchControl(TouchControlType controlType, int primaryAxis, bool invert)
	{
		_controlType = controlType;
		this.primaryAxis = primaryAxis;
		_invert = invert;
	}

	public static bool IsRadialControl(TouchControlType controlType)
	{
		return controlType == TouchControlType.Joystick;
	}

	/// <summary>The touch this control holds, or InvalidTouchId.</summary>
	public int touchId { get { return _touchId; } }
	public TouchPhase touchPhase { get { return _touchPhase; } }
	public bool controlActive { get { return _active; } }
	public bool hasTouchPending { get { return _touchId != InvalidTouchId; } }

	/// <summary>True when the touch began inside the region rather than sliding into it.</summary>
	public virtual bool beganOnPress { get { return _beganOnPress; } }

	public void SetActive(bool active)
	{
		_active = active;
	}

	public bool Contains(Vector2 guiPosition)
	{
		return screenRect.Contains(guiPosition);
	}

	public void BeginTouch(int id, Vector2 guiPosition, bool onPress)
	{
		_touchId = id;
		_touchPosition = guiPosition;
		_beginPending = true;
		_pendingBeganOnPress = onPress;
	}

	public void MoveTouch(Vector2 guiPosition)
	{
		_touchPosition = guiPosition;
		_moved = true;
	}

	public void EndTouch()
	{
		_endPending = true;
	}

	/// <summary>
	/// A touch that began and ended between two frames is held for one frame and released on the
	/// next.
	/// </summary>
	public virtual void Update()
	{
		_buttonDown = _buttonUp = false;
		if (_beginPending)
		{
			_beginPending = false;
			hasTouch = true;
			_buttonDown = true;
			_beganOnPress = _pendingBeganOnPress;
			_timeOfTouchBegin = Time.realtimeSinceStartup;
			_touchPhase = TouchPhase.Began;
			ReadAxes();
			_startAxes = _normalAxes;
		}
		else if (_endPending && hasTouch)
		{
			_endPending = false;
			hasTouch = false;
			_buttonUp = true;
			_touchPhase = TouchPhase.Ended;
			_touchId = InvalidTouchId;
			_normalAxes = _inverseAxes = Vector2.zero;
		}
		else if (hasTouch)
		{
			_touchPhase = _moved ? TouchPhase.Moved : TouchPhase.Stationary;
			ReadAxes();
		}
		_moved = false;
	}

	void ReadAxes()
	{
		Vector2 axes;
		if (IsRadialControl(_controlType))
		{
			float radius = Mathf.Min(screenRect.width, screenRect.height) * 0.5f;
			axes = (_touchPosition - screenRect.center) / radius;
			axes.y = -axes.y;
			if (axes.magnitude > 1f)
			{
				axes = axes.normalized;
			}
			if (axes.magnitude < DeadZone)
			{
				axes = Vector2.zero;
			}
		}
		else
		{
			axes = new Vector2(Mathf.Clamp01((_touchPosition.x - screenRect.xMin) / screenRect.width), Mathf.Clamp01(1f - (_touchPosition.y - screenRect.yMin) / screenRect.height));
		}
		Vector2 inverted = axes;
		inverted[primaryAxis] = IsRadialControl(_controlType) ? -axes[primaryAxis] : 1f - axes[primaryAxis];
		_normalAxes = _invert ? inverted : axes;
		_inverseAxes = _invert ? axes : inverted;
	}

	public bool GetButtonDown()
	{
		return _active && _buttonDown;
	}

	public bool GetButtonUp()
	{
		return _active && _buttonUp;
	}

	public bool GetButton()
	{
		return _active && hasTouch;
	}

	public float GetAxis(int axis)
	{
		return GetButton() ? _normalAxes[axis] : 0f;
	}

	public Vector2 GetAxis2()
	{
		return GetButton() ? _normalAxes : Vector2.zero;
	}

	public Vector2 GetAxisDeltaFromStart()
	{
		return _normalAxes - _startAxes;
	}
}
