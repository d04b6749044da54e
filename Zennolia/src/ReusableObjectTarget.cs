/*
 * Pooled wrapper that gives an ObjectTarget subtype T the lifecycle of ReusableObjectBase while
 * forwarding every camera-target member to the wrapped objectTarget. The setup properties are
 * write-only and pass straight into T's fields, so callers configure the wrapper as they would the
 * target itself. ObjectPoolInit and ObjectPoolRecycle forward to T, and Remove first drops the
 * object from the focuser's tracking and then returns the wrapper to its pool.
 */
using System.Collections.Generic;
using UnityEngine;
using ObjectPool;

/// <summary>
/// T needs a parameterless constructor because the wrapper creates its one inner target itself.
/// </summary>
public class ReusableObjectTarget<T> : ReusableObjectBase<ReusableObjectTarget<T>>, ICameraTarget where T : ObjectTarget, new () {
	public T objectTarget;
	
	public ReusableObjectTarget() {
		// The inner target is created once and reused across pool cycles; recycling resets its
		// fields rather than replacing it.
		objectTarget = new T();
	}
	
	public GameObject target {
		set { objectTarget.target = value;	}
	}
	
	public TrackableObject trackedTargetProperties {
		set { objectTarget.trackedTargetProperties = value;	}
	}
	
	public float fadeInDuration {
		set { objectTarget.fadeInDuration = value; }
	}
	public float fadeOutDuration {
		set { objectTarget.fadeOutDuration = value; }
	}
	public float minProximity {
		set { objectTarget.minProximity = value; }
	}
	public float maxProximity {
		set { objectTarget.maxProximity = value; }
	}
	public float minTimeOffscreen {
		set { objectTarget.minTimeOffscreen = value; }
	}
	public float maxTimeOffscreen {
		set { objectTarget.maxTimeOffscreen = value; }
	}
	
	public Color _actualTargetColor {
		set { objectTarget._actualTargetColor = value; }
	}
	public Color _adjustedTargetColor {
		set { objectTarget._adjustedTargetColor = value;	}
	}
	public Color _priorityAdjustedColor {
		set { objectTarget._priorityAdjustedColor = value; }
	}
	
	//ICameraTarget
	public Color actualTargetColor {
		get { return objectTarget._actualTargetColor;	}
	}
	public Color adjustedTargetColor {
		get { return objectTarget._adjustedTargetColor;	}
	}
	public Color priorityAdjustedColor {
		get { return objectTarget._priorityAdjustedColor; }
	}
	
	public override void ObjectPoolInit() {		
		// Puts the inner target back into Acquiring so each reuse fades in from 0.
		objectTarget.ObjectPoolInit();
	}
	
	public override void ObjectPoolRecycle() {
		// Clears the inner target's object, tracking data, samples and active flag.
		objectTarget.ObjectPoolRecycle();
	}
	
	public DynamicCameraFocuser focuser {
		get {
			return objectTarget.focuser;			
		}
		set {
			objectTarget.focuser = value;
		}
	}
	
	public Vector3 actualTarget {
		get { return objectTarget.actualTarget;	}
	}
	
	public Vector3 adjustedTarget {
		get { return objectTarget.adjustedTarget; }
	}
	
	public Vector3 targetBounds {
		get { return objectTarget.targetBounds; }
		set { objectTarget.targetBounds = value; }
	}
	
	public bool forceMaxZoom {
		get { return objectTarget.forceMaxZoom; }
		set { objectTarget.forceMaxZoom = value; }
	}
	
	public float maxZoomOverride {
		get { return objectTarget.maxZoomOverride; }
		set { objectTarget.maxZoomOverride = value; }
	}
	
	public bool alwaysUseActualPos {
		get { return objectTarget.alwaysUseActualPos; }
		set { objectTarget.alwaysUseActualPos = value; }
	}
	
	public float influence {
		get { return objectTarget.influence; }
	}
	
	public int priority {
		get { return objectTarget.priority; }
		set { objectTarget.priority = value; }
	}
	
	public float priorityInfluence {
		get { return objectTarget.priorityInfluence; }
	}
	
	public void UpdateTargetInfluence() {
		objectTarget.UpdateTargetInfluence();
	}
	
	public void UpdateTargetPriorityInfluence() {
		objectTarget.UpdateTargetPriorityInfluence();
	}	
	
	public bool removeTarget {
		// removeTarget is read-only here because the inner target derives it from its state and
		// tracking data.
		get { return objectTarget.removeTarget; }
	}
	
	public void Remove() {		
		// Remove must run before Recycle, because recycling nulls the target that Remove uses as
		// the key in the focuser's tracked objects.
		objectTarget.Remove();
		Recycle();
	}	
	
	//ICameraTarget
	public bool active {
		get { return objectTarget.active; }
		set { objectTarget.active = value; }
	}
	//End ICameraTarget
}
