/*
 * Keeps the camera on a fixed Transform's world position, so the actual and adjusted targets are
 * always the same point. Influence and priority influence are fixed at 1, and the target never
 * forces or overrides zoom. removeTarget turns true when the flag is set, or when the Transform is
 * null or its game object fails IsValid, so a destroyed anchor drops out without any explicit
 * call.
 */
using UnityEngine;
using CustomExtensions;
using ObjectPool;

[System.Serializable]
public class AbsolutePointTarget : ICameraTarget {
	public Color _actualTargetColor;
	public Color _adjustedTargetColor;
	public Color _priorityAdjustedColor;
	
	public Transform absolutePoint;
	public Vector3 _targetBounds;
    public int priorityLayer = 0;
	
	private bool _removeTarget = false;
	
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
	
	public Vector3 actualTarget {
		get { return absolutePoint.position; }
	}
	
	public Vector3 adjustedTarget {
		get { return absolutePoint.position; }
	}
	
	public Vector3 targetBounds {
		get { return _targetBounds; }
		set { _targetBounds = value; }
	}
	
	public bool forceMaxZoom {
		get { return false; }
	}
	
	public float maxZoomOverride {
		get { return 0; }
	}
	public virtual bool alwaysUseActualPos {
		get;
		set;
	}	
	public float influence {
		get { return 1; }
	}
	public int priority {
		get { return priorityLayer; }
		set { priorityLayer = value; }
	}
	public float priorityInfluence {
		get { return 1; }
	}	
	public void UpdateTargetInfluence() {
		
	}	
	public void UpdateTargetPriorityInfluence() {
		
	}	
	public bool removeTarget {
		// The null check comes before the gameObject access, so a missing Transform short-circuits
		// instead of being dereferenced.
		get { return _removeTarget || absolutePoint == null || absolutePoint.gameObject.IsValid() == false; }
		set { _removeTarget = value; }
	}
	
	public void Remove() {
		// Remove sets the flag back to false, so after this call removeTarget depends only on
		// whether the Transform is still present and valid.
		removeTarget = false;
	}	
	
	
	//ICameraTarget
	public bool active {
		// Always reports active, and the setter discards whatever value it is given.
		get { return true; }
		set {  }
	}
	//End ICameraTarget
	
}
