/*
 * Follows the focuser's focal target, but treats _targetBounds as viewport-relative extents and
 * converts them into a world-space offset on every targetBounds read. The conversion projects the
 * focal point into the viewport, shifts it, and projects it back at the camera's height, so the
 * resulting bounds track zoom and aspect. Influence and priority influence are fixed at 1.
 */
using UnityEngine;
using CustomExtensions;
using ObjectPool;

[System.Serializable]
public class RelativeScreenBoundsTarget : ICameraTarget {
	public Color _actualTargetColor;
	public Color _adjustedTargetColor;
	public Color _priorityAdjustedColor;
	public Vector3 _targetBounds;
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
	
	public Vector3 actualTarget {
		get { return focuser._focalTarget.transform.position; }
	}
	
	public Vector3 adjustedTarget {
		get { return actualTarget; }
	}
	
	private Vector3 GetScreenBounds() {
		var camera = focuser.camera;
		
		// The x extent is divided by the aspect ratio so it shrinks on wide screens; for example,
		// 0.2 at 16:9 becomes about 0.1125 viewport units. The z extent is used as viewport y.
		Vector2 point = (Vector2)camera.WorldToViewportPoint(actualTarget);
		point += new Vector2(_targetBounds.x / camera.aspect, _targetBounds.z);		
		// The camera's y position is passed as the projection depth.
		var normalizedPointPos = camera.ViewportToWorldPoint(new Vector3(point.x, point.y, camera.transform.position.y));
		
		// Only the horizontal x and z difference is returned; y is zeroed.
		var diff = new Vector3(normalizedPointPos.x - actualTarget.x,0,normalizedPointPos.z - actualTarget.z);
		return diff;
	}
	
	public Vector3 targetBounds {
		get { return GetScreenBounds(); }
		// The setter stores viewport-relative values while the getter returns converted world
		// extents, so a value read back differs from the one written.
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
		get;
		set;
	}
	
	public void Remove() {
		removeTarget = false;
	}	
	//ICameraTarget
	public bool active {
		get { return true; }
		set {  }
	}
	//End ICameraTarget
	
}
