/*
 * Turns per-frame touch state from BaseGestureControl into gesture signals: slides, slide toggles,
 * activations that fire only when a touch is not a slide, long presses, double taps and double-tap
 * toggles, plus a control that is active only while a set of paired controls meets per-pair
 * conditions. Each gesture class updates its own flags and stored frame numbers in Update, and its
 * isTriggered, isActive, isReleased and value properties read them. A triggered state compares a
 * stored frame with Time.frameCount, so it reads true only in the frame where Update set it. The
 * slide classes buffer timestamped axis samples in a queue trimmed to the behavior-duration
 * window. TouchActionGUIElement_Paired wraps its own touch control in a GestureTriggeredControl
 * and registers that wrapper as its input action, while screen-region changes still go to the
 * unwrapped control.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[System.Serializable]
public class SlideControl : BaseGestureControl
{
	protected static readonly float k_minActiveTime = 0.08f;
	
	
	/// <summary>
	/// Set once a slide is detected during a touch and cleared when the touch ends; _slideFrame
	/// holds the detection frame.
	/// </summary>
	private bool _slid;
	private int _slideFrame;
	protected float _triggerVelocity;
	protected float _triggerDelta;
	protected Vector2 _slideStartAxes;
	protected float _timeOfSlideBegin;
	
	/// <summary>
	/// One sample per touched frame: real time plus the normal and inverse axis readings from the
	/// base control.
	/// </summary>
	protected struct TouchRecord
	{
		public Vector2 axes;
		public Vector2 inverseAxes;
		public float time;
		
		public TouchRecord(float time, Vector2 axes, Vector2 inverseAxes)
		{
			this.time = time;
			this.axes = axes;
			this.inverseAxes = inverseAxes;
		}
	}
	/// <summary>
	/// Oldest sample first, so trimming by age dequeues from the front.
	/// </summary>
	protected Queue<TouchRecord> _touchRecords = new Queue<TouchRecord>();

	
	public SlideControl(TouchControlType controlType) : base(controlType) { }
	public SlideControl(TouchControlType controlType, int primaryAxis, bool invert, float behaviorDuration, float behaviorVelocity, float behaviorDelta) : base(controlType, primaryAxis, invert, behaviorDuration)
	{
		_triggerVelocity = behaviorVelocity;
		_triggerDelta = behaviorDelta;
	}
	
	public override void Update()
	{
		base.Update();
		
		// The sample is queued before Slid runs, so the current frame is part of the window it
		// inspects.
		if (hasTouch)
			_touchRecords.Enqueue(new TouchRecord(Time.realtimeSinceStartup, _normalAxes, _inverseAxes));
		
		// While _slid stays set, Slid is not called again, so samples keep queuing until the
		// release branch clears them.
		if (hasTouch && !_slid && Slid())
		{
			_slid = true;
			_slideFrame = Time.frameCount;
		}
		else if (_slid && !hasTouch)
		{
			_slid = false;
			_touchRecords.Clear();
		}
	}
	
	
	protected bool Slid()
	{
		if (GetButton())
		{
			// Drops samples older than _behaviorDuration. With a duration of 0.2 and samples at
			// 1.00, 1.10 and 1.25 checked at 1.30, only 1.00 goes (age 0.30); 1.10 has age exactly
			// 0.2 and stays.
			while (Time.realtimeSinceStartup - _touchRecords.Peek().time > _behaviorDuration)
				_touchRecords.Dequeue();
		}
		else if (_touchRecords.Count > 0)
			_touchRecords.Clear();
		
		// At least two samples are needed to measure travel and speed.
		if (_touchRecords.Count > 1)
		{
			TouchRecord firstRecord = _touchRecords.Peek();
			// previousRecord starts as the oldest sample, so the first loop pass compares it with
			// itself: timeDelta is 0 and its velocity counts as 0.
			TouchRecord previousRecord = _touchRecords.Peek();
			// minDelta and maxDelta track the range of primary-axis positions in the window.
			// maxVelocity keeps the largest signed speed, so only movement toward higher values
			// can count. Samples 0.1, 0.3 and 0.6 at t = 0, 0.05 and 0.1 give speeds 0, 4 and 6,
			// so maxVelocity is 6 and the span is 0.5.
			float minDelta = previousRecord.axes[primaryAxis];
			float maxDelta = minDelta;
			float maxVelocity = 0.0f;
			
			foreach (TouchRecord touchRecord in _touchRecords)
			{
				float axisDelta = touchRecord.axes[primaryAxis];
				float axisVelocity = touchRecord.axes[primaryAxis] - previousRecord.axes[primaryAxis];
				float timeDelta = touchRecord.time - previousRecord.time;
				float velocity = (timeDelta > 0.0f ? axisVelocity / timeDelta : 0.0f);
				
				if (axisDelta < minDelta) minDelta = axisDelta;
				if (axisDelta > maxDelta) maxDelta = axisDelta;
				if (velocity > maxVelocity) maxVelocity = velocity;
				previousRecord = touchRecord;
			}
			// After the loop previousRecord is the newest sample. The net move between the oldest
			// and newest samples on the primary axis is compared with the net move of the inverse
			// reading on the other axis.
			bool similarity = primaryAxis == 0 ?
				Mathf.Abs(previousRecord.axes.x - firstRecord.axes.x) > Mathf.Abs(previousRecord.inverseAxes.y - firstRecord.inverseAxes.y) :
				Mathf.Abs(previousRecord.inverseAxes.x - firstRecord.inverseAxes.x) < Mathf.Abs(previousRecord.axes.y - firstRecord.axes.y);
			
			// All three tests are strict: speed above _triggerVelocity, span above _triggerDelta,
			// and the axis comparison.
			if (maxVelocity > _triggerVelocity && maxDelta - minDelta > _triggerDelta && similarity)
				return true;
		}
		return false;
	}
	
	public override bool isTriggered
	{
		get
		{
			return _slid && _slideFrame == Time.frameCount;
		}
	}
	
	public override bool isActive
	{
		get
		{
			// Stays true while the button is held after the slide is detected.
			return _slid && GetButton();
		}
	}
	
	public override bool isReleased
	{
		get
		{
			return _slid && GetButtonUp();
		}
	}
	
	public override float value
	{
		get
		{
			// The axis value is reported only while active and is 0 otherwise.
			return isActive ? GetAxis(primaryAxis) : 0.0f;
		}
	}
}

[System.Serializable]
public class SlideToggleControl : BaseGestureControl
{
	protected static readonly float k_minActiveTime = 0.08f;
	
	
	private bool _slid;
	private int _slideFrame;
	protected float _triggerVelocity;
	protected float _triggerDelta;
	protected Vector2 _slideStartAxes;
	protected float _timeOfSlideBegin;
	/// <summary>
	/// Set when a reverse slide follows the detected slide. It keeps isReleased true until the
	/// touch ends, and the release branch then calls SetActive(true) and clears it.
	/// </summary>
	protected bool _toggleUnset;
	
	protected struct TouchRecord
	{
		public Vector2 axes;
		public Vector2 inverseAxes;
		public float time;
		
		public TouchRecord(float time, Vector2 axes, Vector2 inverseAxes)
		{
			this.time = time;
			this.axes = axes;
			this.inverseAxes = inverseAxes;
		}
	}
	protected Queue<TouchRecord> _touchRecords = new Queue<TouchRecord>();
	
	public SlideToggleControl(TouchControlType controlType) : base(controlType) { }
	public SlideToggleControl(TouchControlType controlType, int primaryAxis, bool invert, float behaviorDuration, float behaviorVelocity, float behaviorDelta) : base(controlType, primaryAxis, invert, behaviorDuration)
	{
		_triggerVelocity = behaviorVelocity;
		_triggerDelta = behaviorDelta;
	}
	
	public override void Update()
	{
		base.Update();
		
		if (hasTouch)
			_touchRecords.Enqueue(new TouchRecord(Time.realtimeSinceStartup, _normalAxes, _inverseAxes));

		
		if (hasTouch && !_slid && CheckSlide())
		{
			_slid = true;
			_slideFrame = Time.frameCount;
			// Clearing here means the later reverse check sees only samples taken after detection.
			_touchRecords.Clear();
		}
		else if (_slid && !hasTouch)
		{
			_slid = false;
			_touchRecords.Clear();
			if (_toggleUnset)
			{
				_toggleUnset = false;
				SetActive(true);
			}
		}
		else if (_slid && CheckSlide(-1.0f))
		{
			SetActive(false);
			_toggleUnset = true;
		}
	}
	
	
	/// <summary>
	/// direction scales positions and speeds, so -1 detects movement toward lower values. Positions
	/// 0.6 then 0.2 over 0.1 s become -0.6 then -0.2, giving a speed of +4.
	/// </summary>
	protected bool CheckSlide(float direction = 1.0f)
	{
		if (GetButton())
		{
			while (Time.realtimeSinceStartup - _touchRecords.Peek().time > _behaviorDuration)
				_touchRecords.Dequeue();
		}
		else if (_touchRecords.Count > 0)
			_touchRecords.Clear();
		
		if (_touchRecords.Count > 1)
		{
			TouchRecord firstRecord = _touchRecords.Peek();
			TouchRecord previousRecord = _touchRecords.Peek();
			float minDelta = previousRecord.axes[primaryAxis] * direction;
			float maxDelta = minDelta;
			float maxVelocity = 0.0f;
			bool isFirstRecord = true;
			
			foreach (TouchRecord touchRecord in _touchRecords)
			{
				// Skipping the oldest sample avoids comparing it with itself; min and max are
				// already seeded from it.
				if (isFirstRecord)
				{
					isFirstRecord = false;
					continue;
				}
				float axisDelta = touchRecord.axes[primaryAxis] * direction;
				float axisVelocity = (touchRecord.axes[primaryAxis] - previousRecord.axes[primaryAxis]) * direction;
				float timeDelta = touchRecord.time - previousRecord.time;
				float velocity = (timeDelta > 0.0f ? axisVelocity / timeDelta : 0.0f);
				
				if (axisDelta < minDelta) minDelta = axisDelta;
				if (axisDelta > maxDelta) maxDelta = axisDelta;
				if (velocity > maxVelocity) maxVelocity = velocity;
				previousRecord = touchRecord;
			}
			
			// The axis comparison uses absolute differences, so direction does not affect it.
			bool similarity = primaryAxis == 0 ?
				Mathf.Abs(previousRecord.axes.x - firstRecord.axes.x) > Mathf.Abs(previousRecord.inverseAxes.y - firstRecord.inverseAxes.y) :
				Mathf.Abs(previousRecord.inverseAxes.x - firstRecord.inverseAxes.x) < Mathf.Abs(previousRecord.axes.y - firstRecord.axes.y);
			
			if (maxVelocity > _triggerVelocity && maxDelta - minDelta > _triggerDelta && similarity)
				return true;
		}
		return false;
	}
	
	public override bool isTriggered
	{
		get
		{
			return _slid && _slideFrame == Time.frameCount;
		}
	}
	
	public override bool isActive
	{
		get
		{
			return _slid && GetButton();
		}
	}
	
	public override bool isReleased
	{
		get
		{
			// Also true from a reverse slide until the touch ends.
			return _slid && (GetButtonUp() || _toggleUnset);
		}
	}
	
	public override float value
	{
		get
		{
			return isActive ? GetAxis(primaryAxis) : 0.0f;
		}
	}
}

[System.Serializable]
public class AntiSlideControl : BaseGestureControl
{
	protected static readonly float k_minActiveTime = 0.08f;


	private bool _activated;
	private int _activatedFrame;
	protected float _triggerVelocity;
	protected float _triggerDelta;
	protected Vector2 _slideStartAxes;
	protected float _timeOfSlideBegin;
	/// <summary>
	/// Set on each touched frame before activation and cleared by activation. If the button is no
	/// longer held while it is still set, the else branch turns it into a queued activation.
	/// </summary>
	protected bool _activationPending;
	/// <summary>
	/// Frame of a touch that ended without activating. It drives a one-frame trigger and active
	/// state, then a release on the next frame.
	/// </summary>
	protected int _queuedActivationFrame;

	protected struct TouchRecord
	{
		public Vector2 axes;
		public Vector2 inverseAxes;
		public float time;
		
		public TouchRecord(float time, Vector2 axes, Vector2 inverseAxes)
		{
			this.time = time;
			this.axes = axes;
			this.inverseAxes = inverseAxes;
		}
	}
	protected Queue<TouchRecord> _touchRecords = new Queue<TouchRecord>();
	

	public AntiSlideControl(TouchControlType controlType) : base(controlType) { }
	public AntiSlideControl(TouchControlType controlType, int primaryAxis, bool invert, float behaviorDuration, float behaviorVelocity, float behaviorDelta) : base(controlType, primaryAxis, invert, behaviorDuration)
	{
		_triggerVelocity = behaviorVelocity;
		_triggerDelta = behaviorDelta;
	}

	public override void Update()
	{
		base.Update();

		if (hasTouch)
		{
			_touchRecords.Enqueue(new TouchRecord(Time.realtimeSinceStartup, _normalAxes, _inverseAxes));
			if (!_activated) _activationPending = true;
		}

		// Activation happens when Slid reports no slide. Because Slid reports a slide when fewer
		// than two samples remain, activation waits for at least two samples in the window.
		if (hasTouch && !_activated && !Slid())
		{
			_activated = true;
			_activatedFrame = Time.frameCount;
			_activationPending = false;
		}
		else if (!hasTouch && _activated)
		{
			_activated = false;
			_touchRecords.Clear();
		}
		else if (_activationPending && !GetButton())
		{
			_queuedActivationFrame = Time.frameCount;
			_activationPending = false;
		}
	}

	
	protected bool Slid()
	{
		if (GetButton())
		{
			while (Time.realtimeSinceStartup - _touchRecords.Peek().time > _behaviorDuration)
				_touchRecords.Dequeue();
		}
		else if (_touchRecords.Count > 0)
			_touchRecords.Clear();
		
		if (_touchRecords.Count > 1)
		{
			TouchRecord firstRecord = _touchRecords.Peek();
			TouchRecord previousRecord = _touchRecords.Peek();
			float minDelta = previousRecord.axes[primaryAxis];
			float maxDelta = minDelta;
			float maxVelocity = 0.0f;
			
			foreach (TouchRecord touchRecord in _touchRecords)
			{
				float axisDelta = touchRecord.axes[primaryAxis];
				float axisVelocity = touchRecord.axes[primaryAxis] - previousRecord.axes[primaryAxis];
				float timeDelta = touchRecord.time - previousRecord.time;
				float velocity = (timeDelta > 0.0f ? axisVelocity / timeDelta : 0.0f);

				if (axisDelta < minDelta) minDelta = axisDelta;
				if (axisDelta > maxDelta) maxDelta = axisDelta;
				if (velocity > maxVelocity) maxVelocity = velocity;
				previousRecord = touchRecord;
			}
			bool similarity = primaryAxis == 0 ?
				Mathf.Abs(previousRecord.axes.x - firstRecord.axes.x) > Mathf.Abs(previousRecord.inverseAxes.y - firstRecord.inverseAxes.y) :
				Mathf.Abs(previousRecord.inverseAxes.x - firstRecord.inverseAxes.x) < Mathf.Abs(previousRecord.axes.y - firstRecord.axes.y);

			if (maxVelocity > _triggerVelocity && maxDelta - minDelta > _triggerDelta && similarity)
				return true;
			return false;
		}

		// Fewer than two samples counts as a slide here, which holds activation back rather than
		// triggering it.
		return true;
	}

	public override bool isTriggered
	{
		get
		{
			bool active = (_activated && _activatedFrame == Time.frameCount) || (_queuedActivationFrame == Time.frameCount);
			return active;
		}
	}
	
	public override bool isActive
	{
		get
		{
			return (_activated && GetButton()) || (_queuedActivationFrame == Time.frameCount);
		}
	}
	
	public override bool isReleased
	{
		get
		{
			// A queued activation on frame N gives a release on frame N+1.
			return (_activated && GetButtonUp()) || (_queuedActivationFrame == Time.frameCount - 1);
		}
	}
	
	public override float value
	{
		get
		{
			return isActive ? GetAxis(primaryAxis) : 0.0f;
		}
	}
}

[System.Serializable]
public class LongPressControl : BaseGestureControl
{
	protected float _timeOfTouch;
	protected bool _longPressActive;
	protected int _activeFrame;
	
	public LongPressControl(TouchControlType controlType) : base(controlType) { }
	public LongPressControl(TouchControlType controlType, int primaryAxis, bool invert, float behaviorDuration) : base(controlType, primaryAxis, invert, behaviorDuration) { }
	
	public override void Update()
	{
		base.Update();

		// The press time is taken on the button-down frame, and the hold is measured from it; the
		// long press also requires _beganOnPress.
		if (GetButtonDown())
			_timeOfTouch = Time.realtimeSinceStartup;
		else if (hasTouch && !_longPressActive && Time.realtimeSinceStartup - _timeOfTouch > _behaviorDuration && _beganOnPress)
		{
			_longPressActive = true;
			// _activeFrame is set only on the first frame past the threshold, so isTriggered is
			// true on that frame alone.
			_activeFrame = Time.frameCount;
		}
		else if (!hasTouch)
			_longPressActive = false;
	}
	
	
	public override bool isTriggered
	{
		get
		{
			return _longPressActive && _activeFrame == Time.frameCount;
		}
	}
	
	public override bool isReleased
	{
		get
		{
			return _longPressActive && GetButtonUp();
		}
	}
	
	public override bool isActive
	{
		get
		{
			// Goes false on the release frame, while value still reports the axis on that frame.
			return _longPressActive && !GetButtonUp();
		}
	}
	
	public override float value
	{
		get
		{
			return _longPressActive ? GetAxis(primaryAxis) : 0.0f;
		}
	}
}

[System.Serializable]
public class DoubleTapControl : BaseGestureControl
{
	protected float _timeOfPreviousBegin;
	protected bool _doubleTapActive;
	
	public DoubleTapControl(TouchControlType controlType) : base(controlType) { }
	public DoubleTapControl(TouchControlType controlType, int primaryAxis, bool invert, float behaviorDuration) : base(controlType, primaryAxis, invert, behaviorDuration) { }
	
	public override void Update()
	{
		base.Update();
		// On release of an ordinary tap, its begin time is kept. With a duration of 0.3, a tap
		// that began at 2.00 followed by a press at 2.25 gives 0.25 < 0.3, so the double tap
		// activates. The gap is measured from the first tap's begin, not from its release.
		if (GetButtonUp() && !_doubleTapActive)
			_timeOfPreviousBegin = _timeOfTouchBegin;
		else if (GetButtonDown() && Time.realtimeSinceStartup - _timeOfPreviousBegin < _behaviorDuration)
		    _doubleTapActive = true;
		else if (!hasTouch && _doubleTapActive)
			_doubleTapActive = false;
	}
	
	
	public override bool isTriggered
	{
		get
		{
			return GetButtonDown() && _doubleTapActive;
		}
	}
	
	public override bool isReleased
	{
		get
		{
			return GetButtonUp() && _doubleTapActive;
		}
	}
	
	public override bool isActive
	{
		get
		{
			return GetButton() && _doubleTapActive;
		}
	}
}

[System.Serializable]
public class DoubleTapToggleControl : BaseGestureControl
{
	protected float _timeOfPreviousBegin;
	protected bool _doubleTapActive;
	protected bool _doubleTapReleased;
	
	public DoubleTapToggleControl(TouchControlType controlType) : base(controlType) { }
	public DoubleTapToggleControl(TouchControlType controlType, int primaryAxis, bool invert, float behaviorDuration) : base(controlType, primaryAxis, invert, behaviorDuration) { }
	
	public override void Update()
	{
		base.Update();
		// Reading the properties after Update in the same frame: a quick tap pair sets
		// _doubleTapActive on the second press (isTriggered). Its release sets _doubleTapReleased.
		// The next release records a begin time, and a quick following press toggles the state off
		// (isReleased). The release after that clears _doubleTapReleased.
		if (GetButtonUp() && !_doubleTapActive && _doubleTapReleased)
			_doubleTapReleased = false;
		else if (GetButtonUp() && (!_doubleTapActive || _doubleTapReleased))
			_timeOfPreviousBegin = _timeOfTouchBegin;
		else if (GetButtonUp() && _doubleTapActive)
			_doubleTapReleased = true;
		else if (GetButtonDown() && Time.realtimeSinceStartup - _timeOfPreviousBegin < _behaviorDuration)
			_doubleTapActive = !_doubleTapActive;
	}
	
	
	public override bool isTriggered
	{
		get
		{
			return GetButtonDown() && _doubleTapActive && !_doubleTapReleased;
		}
	}
	
	public override bool isReleased
	{
		get
		{
			return GetButtonDown() && !_doubleTapActive && _doubleTapReleased;
		}
	}
	
	public override bool isActive
	{
		get
		{
			// True only while the finger is down in the toggled-on state, not between taps.
			return GetButton() && _doubleTapActive;
		}
	}
}

public class TouchActionGUIElement_Paired : TouchActionGUIElement
{
	/// <summary>
	/// The inspector-assigned pair is appended in Awake, so additionalPairedBehaviors holds every
	/// pair the wrapper checks.
	/// </summary>
	public TouchActionGUIElement pairControl;
	public PairedBehavior pairedBehavior;
	protected NormalActionControl _pairedControl;
	protected TouchControl _baseControl;

	[System.Serializable]
	public struct PairedControl
	{
		public TouchActionGUIElement pairControl;
		public PairedBehavior pairedBehavior;
		public PairedControl(TouchActionGUIElement pairControl, PairedBehavior pairedBehavior)
		{
			this.pairControl = pairControl;
			this.pairedBehavior = pairedBehavior;
		}
		public bool PairedIsActive()
		{
			return pairControl.Control != null && (pairControl.Control as NormalActionControl).isActive;
		}
	}

	public List<PairedControl> additionalPairedBehaviors = new List<PairedControl>();

	public TouchActionGUIElement_Paired() : base()
	{
	}

	public override void Awake()
	{
		base.Awake();
		additionalPairedBehaviors.Add(new PairedControl(pairControl, pairedBehavior));
	}

	public override void SetEnabled(bool enabled)
	{
		if (enabled)
		{
			// The old registrations are dropped and the touch control is rebuilt before the
			// wrapper is built around the fresh control. _baseControl is nulled so
			// SetControlRegion does nothing until RegisterInputAction sets it again.
			DeregisterTouchControl();
			DeregisterInputAction();
			InitializeTouchControl();
			_baseControl = null;
			_pairedControl = new GestureTriggeredControl(controlType, _touchControl, this.additionalPairedBehaviors, primaryAxis, invert, triggerBehaviorDuration);
		}

		base.SetEnabled(enabled);

		// After base setup, _touchControl refers to the wrapper rather than the raw control.
		if (enabled) _touchControl = _pairedControl;
	}

	protected override void RegisterTouchControl()
	{
		base.RegisterTouchControl();
	}

	protected override void RegisterInputAction()
	{
		// The wrapper is swapped in only for the base registration, so the input action is bound
		// to it. The raw control is then restored and kept in _baseControl for region updates.
		_baseControl = _touchControl;
		NormalActionControl touchControl = _touchControl;
		_touchControl = _pairedControl;
		base.RegisterInputAction();
		_touchControl = touchControl;
	}

	protected override void SetControlRegion(Rect screenRect)
	{
		// Dead zone and screen rect go to the raw control, which does the touch tracking; the
		// wrapper has no region of its own.
		if (_baseControl != null)
		{
			_baseControl.DeadZone = deadZone;
			_baseControl.screenRect = screenRect;
		}
	}
}

[System.Serializable]
public class GestureTriggeredControl : BaseGestureControl
{
	/// <summary>
	/// The wrapped raw control; this class calls its Update directly instead of base.Update.
	/// </summary>
	private NormalActionControl _baseControl;
	/// <summary>
	/// _stateActive holds the result of the last Update, and _pairStateChange is true only in a
	/// frame where that result changed.
	/// </summary>
	private bool _pairStateChange = false;
	private bool _stateActive = false;
	private List<TouchActionGUIElement_Paired.PairedControl> _pairedControls;
	
	public GestureTriggeredControl(TouchControlType controlType):base(controlType) { }
	public GestureTriggeredControl(TouchControlType controlType, NormalActionControl baseControl, List<TouchActionGUIElement_Paired.PairedControl> pairedControls, int primaryAxis, bool invert, float behaviorDuration) : base(controlType, primaryAxis, invert, behaviorDuration)
	{
		this._baseControl = baseControl;
		this._pairedControls = pairedControls;
	}

	public override bool beganOnPress
	{
		get
		{
			return _baseControl.beganOnPress;
		}
	}

	public override void Update()
	{
		_baseControl.Update();
		// The state is active only if every pair passes; an empty list leaves it true.
		bool stateActive = true;
		for (int i = 0; i < _pairedControls.Count; i++) {
			if (!GetActiveState(_pairedControls[i])) {
				stateActive = false;
				break;
			}
		}
		// Comparing with the previous result yields the one-frame edges that isTriggered and
		// isReleased read.
		if (_stateActive != stateActive)
			_pairStateChange = true;
		else
			_pairStateChange = false;
		_stateActive = stateActive;
	}

	private bool GetActiveState(TouchActionGUIElement_Paired.PairedControl pairedControl)
	{
		// A pair whose control exists fails when that control is not enabled for control or when
		// its touch just ended while the base touch is in some other phase.
		if (pairedControl.pairControl.Control != null) {
			if (!pairedControl.pairControl.Control.controlActive || IsPairedControlActiveMismatch(pairedControl))
				return false;
		}
		// Each pair check reads _stateActive from the previous Update, because it is only replaced
		// after the loop.
		bool baseControlIsActive = _baseControl.isActive;
		switch (pairedControl.pairedBehavior) {
		// Triggered, PressTriggered and Released latch. The pair condition is needed only to enter
		// the state, after which the base control being active keeps it. A partner released while
		// the base is still held leaves the state on.
		case PairedBehavior.Triggered:
			return (_stateActive || pairedControl.PairedIsActive()) && baseControlIsActive;
		case PairedBehavior.PressTriggered:
			return (_stateActive || (pairedControl.PairedIsActive() && pairedControl.pairControl.Control.beganOnPress)) && baseControlIsActive;
		case PairedBehavior.Released:
			return (_stateActive || !pairedControl.PairedIsActive()) && baseControlIsActive;
		// Active and Inactive have no latch; the partner's condition must hold on every frame.
		case PairedBehavior.Active:
			return pairedControl.PairedIsActive () && baseControlIsActive;
		case PairedBehavior.Inactive:
			return !pairedControl.PairedIsActive() && baseControlIsActive;
		default:
			return false;
		}
	}

	private bool IsPairedControlActiveMismatch(TouchActionGUIElement_Paired.PairedControl pairedControl)
	{
		// True when the partner's touch ended while the base touch is neither moving nor
		// stationary, for example in Began, and still has a valid id.
		return pairedControl.pairControl.Control != null && pairedControl.pairControl.Control.touchPhase == TouchPhase.Ended && BaseControlStillActive();
	}

	private bool BaseControlStillActive()
	{
		return _baseControl.touchPhase != TouchPhase.Moved && _baseControl.touchPhase != TouchPhase.Stationary && _baseControl.touchId != TouchControl.InvalidTouchId;
	}

	public override bool isTriggered
	{
		get
		{
			return _stateActive && _pairStateChange;
		}
	}
	
	public override bool isReleased
	{
		get
		{
			return !_stateActive && _pairStateChange;
		}
	}
	
	public override bool isActive
	{
		get
		{
			return _stateActive;
		}
	}
	
	public override float value
	{
		get
		{
			// Reports 1 when active and 0 otherwise instead of an axis reading.
			return isActive ? 1.0f : 0.0f;
		}
	}
}
