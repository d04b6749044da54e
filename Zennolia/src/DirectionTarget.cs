/*
 * Abstract camera target that looks ahead of a point along a direction. It offsets actualTarget by
 * direction scaled between minHeadingDistance and maxHeadingDistance by influence, then smooths
 * the result as a moving average over the last maxSamples frames. Subclasses supply the point, the
 * direction, influence updates and removal. forceMaxZoom and maxZoomOverride map onto
 * forceMaxCameraHeight and maxCameraHeightOverride.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using CustomExtensions;
using ObjectPool;

public abstract class DirectionTarget : ICameraTarget {
	public float minHeadingDistance;
	public float maxHeadingDistance;
	
	public bool forceMaxCameraHeight;
	public float maxCameraHeightOverride;

	public Color _actualTargetColor;
	public Color _adjustedTargetColor;
	public Color _priorityAdjustedColor;

    public int priorityLayer = 0;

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
	
	public abstract Vector3 actualTarget {
		get;
	}
	
	protected abstract Vector3 direction { 
		get;
	}
    protected Vector3 _adjustedTarget = Vector3.zero;
    public Vector3 adjustedTarget
    {
        get
        {
            // The value is computed at most once per frame, so repeated reads in one frame return
            // the cached point and add no extra samples.
            if (_lastFrameTargetUpdated < Time.frameCount)
            {
                // For example, with minHeadingDistance 2, maxHeadingDistance 10 and influence 0.5,
                // the point sits 6 times the direction vector ahead of actualTarget.
                _adjustedTarget =
                    actualTarget + direction*Mathf.Lerp(minHeadingDistance, maxHeadingDistance, influence);

                _targetAverages.Enqueue(_adjustedTarget);
                // With maxSamples 1 the queue holds only the current frame's value, so no
                // smoothing happens; with 3 the result is the mean of the last three frames.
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
	
	public Vector3 targetBounds {
		get;
		set;
	}
	
	public bool forceMaxZoom {
		get { return forceMaxCameraHeight; }
	}
	
	public float maxZoomOverride {
		get { return maxCameraHeightOverride; }
	}

	public virtual bool alwaysUseActualPos {
		get;
		set;
	}
	
	public float influence {
		get;
		protected set;
	}

	public int priority
    {
        get { return priorityLayer; }
        set { priorityLayer = value; }
    }

    public float priorityInfluence {
		get;
		protected set;
	}
	
	public abstract void UpdateTargetInfluence();

    protected int _lastFrameTargetUpdated = -1;
    protected Queue<Vector3> _targetAverages = new Queue<Vector3>();
    /// <summary>
    /// The length of the moving-average window in frames; the default of 1 turns smoothing off.
    /// </summary>
    public int maxSamples = 1;
    public abstract void UpdateTargetPriorityInfluence();	
	
	public abstract bool removeTarget { get; set; }
	
	public abstract void Remove();
	public bool active {
		get { return true; }
		set {  }
	}
}
