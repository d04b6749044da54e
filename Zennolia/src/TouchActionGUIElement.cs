/*
 * Touch GUI element that builds, in Awake, the touch control type chosen by triggerBehavior. Once
 * enabled, it registers that control with the touch input manager and as a source for its action
 * on the GrubbyMouse player input manager. Update drives the control each frame. OnDestroy removes
 * both registrations if the element was enabled and the application has not quit.
 */
using UnityEngine;

public class TouchActionGUIElement : TouchInputGUIElement
{
	public InputActions action;
	public TouchControlType controlType;
	public TouchBehavior triggerBehavior = TouchBehavior.Normal;
	public bool _multiTouchDisabled;
	public bool invert;
    public int primaryAxis;
    public float triggerBehaviorDuration;
    public float triggerVelocity;
    public float triggerDelta;
	
	protected NormalActionControl _touchControl;
	
	/// <summary>
	/// Null until Awake has built the control.
	/// </summary>
	public override TouchControl Control => _touchControl;

    /// <summary>
    /// Radial hit testing follows the chosen control type.
    /// </summary>
    protected override bool radialRegion => TouchControl.IsRadialControl(controlType);

    public virtual void Awake()
	{
		InitializeTouchControl();
	}

    protected void InitializeTouchControl()
    {
	    // Flick and double-tap kinds take only a duration, while the slide kinds also take
	    // velocity and delta thresholds. Normal and any unlisted behavior get a plain
	    // NormalActionControl.
	    switch(triggerBehavior)
	    {
            case TouchBehavior.Flick:
                _touchControl = new FlickControl(controlType, primaryAxis, invert, triggerBehaviorDuration);
                break;
            case TouchBehavior.Slide:
                _touchControl = new SlideControl(controlType, primaryAxis, invert, triggerBehaviorDuration, triggerVelocity, triggerDelta);
                break;
            case TouchBehavior.SlideToggle:
                _touchControl = new SlideToggleControl(controlType, primaryAxis, invert, triggerBehaviorDuration, triggerVelocity, triggerDelta);
                break;
            case TouchBehavior.AntiSlide:
                _touchControl = new AntiSlideControl(controlType, primaryAxis, invert, triggerBehaviorDuration, triggerVelocity, triggerDelta);
                break;
            case TouchBehavior.DoubleTap:
                _touchControl = new DoubleTapControl(controlType, primaryAxis, invert, triggerBehaviorDuration);
                break;
            case TouchBehavior.DoubleTapToggle:
                _touchControl = new DoubleTapToggleControl(controlType, primaryAxis, invert, triggerBehaviorDuration);
                break;
            case TouchBehavior.Hold:
                _touchControl = new LongPressControl(controlType, primaryAxis, invert, triggerBehaviorDuration);
                break;
            default:
                _touchControl = new NormalActionControl(controlType, primaryAxis, invert);
                break;
	    }
    }
    public override void SetEnabled(bool enabled)
    {
        base.SetEnabled(enabled);

        // Only enabling registers; nothing here deregisters on disable.
        if (enabled)
        {
            RegisterTouchControl();
            RegisterInputAction();
        }
    }

	void OnDestroy()
    {
        // Deregistration runs in the reverse order of registration.
        if (!ApplicationStatusManager.ApplicationHasQuit && _enabled)
        {
            DeregisterInputAction();
            DeregisterTouchControl();
        }
    }

    protected virtual void RegisterInputAction()
    {
        Singleton<InputManager>.Instance._PlayerInputManagers[(int)PlayerInputManager.InputScheme.GrubbyMouse].RegisterInputSourceWithAction(action, _touchControl);
    }

	protected virtual void DeregisterInputAction()
    {
        Singleton<InputManager>.Instance._PlayerInputManagers[(int)PlayerInputManager.InputScheme.GrubbyMouse].DeregisterInputSourceWithAction(action, _touchControl);
    }

    protected virtual void RegisterTouchControl()
    {
        TouchInputManager.RegisterTouchControl(_touchControl);
        // The multi-touch setting is copied on every enable, after registration.
        _touchControl._multiTouchDisabled = _multiTouchDisabled;
    }

	protected virtual void DeregisterTouchControl()
    {
        TouchInputManager.DeregisterTouchControl(_touchControl);
    }
	
    public override void Update()
    {
	    base.Update();

		if(_touchControl != null)
		{
        	_touchControl.Update();
		}
    }
}
