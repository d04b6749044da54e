/*
 * Camera target that follows a GameObject, with an influence faded by a state machine running from
 * Acquiring to OnScreen/OffScreen, then Releasing and Released. UpdateTargetInfluence, called each
 * frame, sets influence to the product of a fade-in/fade-out factor and an off-screen factor. Both
 * factors read and change _currentState through TrackableObject visibility. adjustedTarget blends
 * from a start point toward the object by that influence, then averages the result over maxSamples
 * frames with a per-frame cache. removeTarget turns true once Released or once the tracking
 * component is missing, disabled or not tracking; ObjectPoolInit and ObjectPoolRecycle reset the
 * target between pooled uses.
 */
using UnityEngine;
using System.Collections;
using CustomExtensions;
using System.Collections.Generic;
using ObjectPool;

[System.Serializable]
public class ObjectTarget : ICameraTarget {
	public enum ObjectTargetState {
		Acquiring,
		OnScreen,
		OffScreen,
		Releasing,
		Released
	}
	public float minProximity;
	public float targetBoundsPadding;
	public Color _actualTargetColor;
	public Color _adjustedTargetColor;
	public Color _priorityAdjustedColor;
	
	[HideInInspector]
	public GameObject target;
	public TrackableObject trackedTargetProperties;
	
	/// <summary>
	/// Measured in scaled Time.time, so the fades slow down or pause with the time scale.
	/// </summary>
	protected float _timeOfStateChange;
	protected ObjectTargetState _currentState;
	
	protected Vector3 _lastPosition;
	protected Vector3 _adjustedTarget;

	protected bool onScreenTriggered = false;
	
	protected float _influence;
	public int priorityLayer = 0;
	protected float _priorityInfluence;
	
	public float fadeInDuration = 2f;
	public float fadeOutDuration = 1f;
	public float maxProximity = 150;
	
	public float minTimeOffscreen = 5f;
	public float maxTimeOffscreen = 3f;
	public float offscreenZoomFade = 0.5f;
	
	public Color actualTargetColor {
		get { return _actualTargetColor; }
	}
	
	public Color adjustedTargetColor {
		get { return _adjustedTargetColor; }
	}
	
	public Color priorityAdjustedColor {
		get { return _priorityAdjustedColor; }
	}
	
	public DynamicCameraFocuser focuser {
		get;
		set;
	}
	
	public virtual Vector3 actualTarget {
		get {
			// Unity's bool conversion is false for destroyed objects, so the last known position
			// is kept and the target starts fading out. The state guard stops repeated reads from
			// restarting the fade timer.
			if(target)
				_lastPosition = target.transform.position;
			else if(_currentState != ObjectTargetState.Releasing) {
				ChangeTargetState(ObjectTargetState.Releasing);

			}

            return _lastPosition;
		}
	}

    protected int _lastFrameTargetUpdated = -1;
    protected Queue<Vector3> _targetAverages = new Queue<Vector3>();
    public int maxSamples = 1;
    public Vector3 adjustedTarget {
		get {
			// This path bypasses both the blend and the per-frame averaging cache.
			if (alwaysUseActualPos)
				return actualTarget;


			if (_lastFrameTargetUpdated < Time.frameCount) {
		        AdjustTarget();

		        _targetAverages.Enqueue(_adjustedTarget);
		        if (_targetAverages.Count > maxSamples)
		        {
		            _targetAverages.Dequeue();
		        }

		        Vector3 tempAdjustedTarget = Vector3.zero;
		        foreach (Vector3 sample in _targetAverages)
		        {
		            tempAdjustedTarget += sample;
		        }
		        tempAdjustedTarget /= _targetAverages.Count;
		        _adjustedTarget = tempAdjustedTarget;

		        _lastFrameTargetUpdated = Time.frameCount;
		    }

		    return _adjustedTarget;
		}
	}

    private void AdjustTarget() {
        // An influence of 0 places the point at the start and 1 places it on the object.
        // Off-screen targets always start from the focuser's focal target position.
        if (focuser.lerpTargetsFromViewBounds == true && _currentState != ObjectTargetState.OffScreen) {
            _adjustedTarget = Vector3.Lerp(GetClampedTarget(), actualTarget, influence);
        }
        else {
            _adjustedTarget = Vector3.Lerp(focuser.focalTargetPosition, actualTarget, influence);
        }
    }

    private Vector3 GetClampedTarget() {
        Vector2 offsetFocus = actualTarget.ToVector2();        
        return offsetFocus.ToVector3();
    }

    public Vector3 targetBounds {
		get;
		set;
	}
	
	public bool forceMaxZoom {
		get;
		set;
	}
	
	public float maxZoomOverride {
		get;
		set;
	}
	
	public bool alwaysUseActualPos {
		get;
		set;
	}
	
	public float influence {
		get { return _influence; }
	}
	
	public void UpdateTargetInfluence() {
		// Losing the object starts the fade-out, which ends in Released and then removal.
		if(target == null && _currentState != ObjectTargetState.Releasing) {
			ChangeTargetState(ObjectTargetState.Releasing);
		}
		
		//TimeEase into view
		_influence = GetTimeTrackedInfluence() * GetTimeOffscreenInfluence();
	}

	protected float GetTimeTrackedInfluence() {
		float secondsSinceStateChange = (Time.time - _timeOfStateChange);
		
		// A null target counts as off screen, so trackedTargetProperties is not read.
		bool isOnscreen = target != null ? trackedTargetProperties.isOnscreen : false;
		
		//Fading in or out
		if(_currentState == ObjectTargetState.Acquiring) {
			// Acquiring ends at full influence when fadeInDuration runs out or as soon as the
			// object appears on screen. Until then, with fadeInDuration 2, 0.5 seconds in gives
			// 0.25.
			if(secondsSinceStateChange > fadeInDuration || isOnscreen != false)	{
				if(isOnscreen)	
					ChangeTargetState(ObjectTargetState.OnScreen);
				else
					ChangeTargetState(ObjectTargetState.OffScreen);
				
				return 1f;
			}
			else if(active == true) {
				return Mathf.Lerp(0f, 1f, secondsSinceStateChange/fadeInDuration);	
			}					
		}
		else if(_currentState == ObjectTargetState.OffScreen && active == false) {
			ChangeTargetState(ObjectTargetState.Acquiring);
			secondsSinceStateChange = 0f;
		}
		else if(_currentState == ObjectTargetState.Releasing) {
			if(secondsSinceStateChange > fadeOutDuration) {
				ChangeTargetState(ObjectTargetState.Released);
				return 0f;
			}
			// For example, with fadeOutDuration 1, 0.25 seconds in gives 0.75.
			return Mathf.Lerp(1f, 0f, secondsSinceStateChange/fadeOutDuration);
		}		
		else if(_currentState == ObjectTargetState.OnScreen || _currentState == ObjectTargetState.OffScreen)
		{
			return 1f;
		}
		
		return 0f;
	}
	
	//Called every frame
	protected float GetTimeOffscreenInfluence() {		
		
		bool isOnscreen = target != null ? trackedTargetProperties.isOnscreen : false;
		// The flag latches true the first time the object is seen on screen and is cleared only by
		// ObjectPoolRecycle.
		if(isOnscreen == true && onScreenTriggered == false) {
			onScreenTriggered = isOnscreen;
		}
		
		// Only OnScreen and OffScreen toggle here; Acquiring and Releasing are left to
		// GetTimeTrackedInfluence.
		if(_currentState == ObjectTargetState.OnScreen && isOnscreen == false) {
			ChangeTargetState(ObjectTargetState.OffScreen);
		}
		else if(_currentState == ObjectTargetState.OffScreen && isOnscreen == true) {
			ChangeTargetState(ObjectTargetState.OnScreen);
		}
		
		if(_currentState == ObjectTargetState.OffScreen || active == false) {
			// Once the object is more than 10 units beyond the focuser's acquire distance from the
			// screen edge, the state is written directly without resetting the timer, and
			// removeTarget turns true.
			if(target && trackedTargetProperties.distanceFromScreenEdge > focuser.enemyAcquireDistanceFromScreen + 10f) {
				_currentState = ObjectTargetState.Released;
			}
		}
		else if(_currentState == ObjectTargetState.Releasing)
		{
			return 0f;
		}
		
		return 1f;
	}
	
	private void ChangeTargetState(ObjectTargetState newState) {
		_currentState = newState;
		_timeOfStateChange = Time.time;
	}

	public int priority {
		get { return priorityLayer; }
		set { priorityLayer = value; }
	}
	
	public float priorityInfluence {
		get { return _priorityInfluence; }
	}
	
	public virtual void UpdateTargetPriorityInfluence() {
		_priorityInfluence = 1f;
	}
	
	public bool removeTarget {
		// Checks are ordered so that a null trackedTargetProperties short-circuits before its
		// members are read.
		get { return _currentState == ObjectTargetState.Released || trackedTargetProperties == null || trackedTargetProperties.gameObject.IsValid() == false || trackedTargetProperties.enabled == false || trackedTargetProperties.trackableByCamera == false || trackedTargetProperties.isTracking == false; }
	}
	
	public void Remove() {
		// The target GameObject is the key, so this must run before ObjectPoolRecycle nulls it.
		focuser._trackedObjects.Remove(target);
	}
	
	public void ObjectPoolInit() {
		// Entering Acquiring stamps the state-change time, which starts the fade-in from 0.
		ChangeTargetState(ObjectTargetState.Acquiring);
	}
	
	public virtual void ObjectPoolRecycle() {
        // Clearing the samples keeps the next use from averaging in the positions of a previous
        // object.
        if (_targetAverages.Count > 0)
        {
            _targetAverages.Clear();
        }
		
		target = null;
		onScreenTriggered = false;
		trackedTargetProperties = null;
		active = false;
	}
	
	//ICameraTarget
	public bool active {
		get; set;
	}
	//End ICameraTarget
}
