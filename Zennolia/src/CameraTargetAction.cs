/*
 * A scripted camera move that blends the focuser toward actualTarget, holds there, and then either
 * passes control to a chained nextAction or blends back out. InitializeAction must run first: it
 * resets the clocks, enters Lerping, fires startCallback and takes the focuser from
 * GameCameraManager. Each UpdateTargetInfluence call advances time using realtimeSinceStartup, so
 * it ignores Time.timeScale, and then steps the state: Lerping raises influence and keeps
 * prevAction ticking, Releasing raises it again toward removal, and Updating waits out
 * holdDuration. CompleteAction either queues nextAction on DynamicCameraFocuser, as an override or
 * a normal action, or switches this action to Releasing.
 */
using UnityEngine;
using ObjectPool;
using System;

[System.Serializable]
public class CameraTargetAction : ICameraTarget {
	public enum ActionStates {
		Lerping,
		Updating,
		Transfering,		
		Releasing
	}

	public delegate void CameraTargetActionUpdate(CameraTargetAction action);

	/// <summary>
	/// A shared ease-in-out curve from (0,0) to (1,1), used whenever moveToCurve has not been
	/// assigned.
	/// </summary>
	private static AnimationCurve _defaultCurve = AnimationCurve.EaseInOut(0,0,1,1);
	
	/// <summary>
	/// Auto-completion is checked only while holdDuration is greater than -1, so the default of -1
	/// keeps the action in Updating until CompleteAction is called from outside.
	/// </summary>
	public float holdDuration = -1;
	
	public float moveToDuration;
	public AnimationCurve moveToCurve;
	public float releaseDuration;
	public AnimationCurve releaseCurve;
	
	public CameraTargetAction prevAction;
	public CameraTargetAction nextAction;
	
	public System.Action startCallback;
	public System.Action completedCallback;
	
	public float stateTime;
	public float timeAlive;
	
	protected float _lastUpdateTime;
	
	protected Vector3 _clampedPosition;

    protected Vector3 _focuserStartPos;
    protected bool _startPosSet = false;

    public CameraTargetActionUpdate ActionUpdate;

    public int priorityLayer = 0;
    
    	
	public ActionStates state{ get; set; }

    public bool overrideAction { get; set; }
	
	public virtual void InitializeAction() {
		if(moveToCurve == null) {
			moveToCurve = _defaultCurve;
		}

		// Without this reset, the first dt would be measured from zero and would count the whole
		// time since startup.
		_lastUpdateTime = Time.realtimeSinceStartup;
		
		timeAlive = 0;
		stateTime = 0;
		state = ActionStates.Lerping;
		
		if(startCallback != null) {
			startCallback();
		}
		
		focuser = GameCameraManager.GetGameCameraController().cameraFocuser;
	}
	
	public void AbortAction() {
		removeTarget = true;
	}
	
	public void CompleteAction() {
		if(nextAction != null) {
			// removeTarget is set true below, so a second CompleteAction call skips this block and
			// does not queue nextAction or fire completedCallback twice.
			if(!removeTarget) {
				if(completedCallback != null) {
					completedCallback();
				}
				
				stateTime = 0f;
				removeTarget = true;
				state = ActionStates.Transfering;
				
				// Linking back lets nextAction blend from this action's adjustedTarget, keep it
				// ticking while it lerps, and flag it for removal once it reaches full influence.
				nextAction.prevAction = this;


                if(overrideAction)
                    DynamicCameraFocuser.AddOverrideTargetAction(nextAction);
                else
					DynamicCameraFocuser.AddTargetAction(nextAction);
            }
		}
		else {
			if(state != ActionStates.Releasing) {
				forceMaxZoom = false;
				maxZoomOverride = 0;
				stateTime = 0f;
				state = ActionStates.Releasing;
			}				
		}
		
	}
	
	public void UpdateTargetInfluence() {
		float dt = Time.realtimeSinceStartup - _lastUpdateTime;
		
		timeAlive += dt;
		stateTime += dt;
		
		_lastUpdateTime = Time.realtimeSinceStartup;

        if(ActionUpdate != null)
            ActionUpdate(this);

		if(state == ActionStates.Lerping) {

            _clampedPosition = GetClampedTarget();
            // For example, with moveToDuration 2 and stateTime 1, the default curve is evaluated
            // at 0.5 and gives an influence of 0.5. With a duration of 0, any positive stateTime
            // divides to infinity, which clamps to 1 and finishes the lerp at once.
            influence = Mathf.Lerp(0f, 1f, moveToCurve.Evaluate(Mathf.Clamp01(stateTime/moveToDuration)));
			
			if(prevAction != null)
				prevAction.UpdateTargetInfluence();
			
			// Exact equality holds once the clamped time reaches 1, provided the curve ends at 1.
			if(influence == 1f) {				
				stateTime = 0;
				state = ActionStates.Updating;
				if(prevAction != null) {
					prevAction.removeTarget = true;
				}
			}
		}
		else if(state == ActionStates.Releasing) {
            _clampedPosition = GetClampedTarget();
            // Influence climbs from 0 to 1 over releaseDuration; adjustedTarget reads it in
            // reverse, moving from actualTarget back to _clampedPosition.
            influence = Mathf.Lerp(0f, 1f, moveToCurve.Evaluate(Mathf.Clamp01(stateTime/releaseDuration)));
			
			if(influence == 1f)
				removeTarget = true;
		}		
		else if(holdDuration > -1f) {
			// Only the Updating state counts against holdDuration; Transfering waits for removal.
			if(state == ActionStates.Updating) {
				if(stateTime > holdDuration) {
					CompleteAction();
				}
			}
		}
	}

    private Vector3 GetClampedTarget() {
        Vector2 offsetFocus = actualTarget.ToVector2();
        return offsetFocus.ToVector3();
    }


    public virtual DynamicCameraFocuser focuser {
		get;
		set;
	}
	public virtual Vector3 actualTarget {
		get;
		set;
	}
	
	public virtual Vector3 adjustedTarget {
		get {

            
			// While lerping, the blend starts from the previous action's adjusted point if there
			// is one, otherwise from the focuser's position for override actions or from
			// _clampedPosition for normal ones.
			if(state == ActionStates.Lerping) {
				if(prevAction != null)
					return Vector3.Lerp(prevAction.adjustedTarget, actualTarget, influence);
				else
				{
				    if (!_startPosSet)
				    {
				        // The focuser position is captured on the first read only, so later frames
				        // keep blending from the same starting point.
				        _startPosSet = true;
				        _focuserStartPos = focuser.transform.position;
				    }
                    return Vector3.Lerp(overrideAction ? _focuserStartPos : _clampedPosition, actualTarget, influence);
				}
			}
			else if(state == ActionStates.Updating || state == ActionStates.Transfering) {
				return actualTarget;
			}
			else if(state == ActionStates.Releasing)
			{
				
				// An influence of 0 gives actualTarget and 1 gives _clampedPosition, so releasing
				// moves the focus back out.
				return Vector3.Lerp(actualTarget, _clampedPosition, influence);
			}
			else
				return actualTarget;
		}
	}
	public virtual Vector3 targetBounds {
		get;
		set;
	}
	public virtual bool forceMaxZoom {
		get;
		set;
	}
	public virtual float maxZoomOverride {
		get;
		set;
	}
	public virtual bool alwaysUseActualPos {
		get;
		set;
	}
	public virtual float influence {
		get;
		set;
	}

	public virtual int priority
    {
        get { return priorityLayer; }
        set { priorityLayer = value; }
    }

	public virtual float priorityInfluence {
		get;
		set;
	}	
	public virtual void UpdateTargetPriorityInfluence() {
		
	}	
	public virtual bool removeTarget {
		get;
		set;
	}
	public virtual void Remove() {
			
	}
	public virtual Color actualTargetColor {
		get;
		set;
	}
	public virtual Color adjustedTargetColor {
		get;
		set;
	}
	public virtual Color priorityAdjustedColor {
		get;
		set;
	}
	
	//ICameraTarget
	public bool active {
		// Always reports active, and the setter ignores its value.
		get { return true; }
		set {  }
	}
	//End ICameraTarget
}
