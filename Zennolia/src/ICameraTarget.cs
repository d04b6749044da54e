/*
 * Declares what a camera target exposes to the DynamicCameraFocuser it holds: an actual and an
 * adjusted point, bounds, zoom overrides, influence and priority weights, marker colours, and
 * calls that refresh those weights or remove the target.
 */
using UnityEngine;

/// <summary>
/// Something the dynamic camera keeps in view, within its priority layer.
/// </summary>
public interface ICameraTarget
{
	DynamicCameraFocuser focuser { get; set; }
	Vector3 actualTarget { get; }
	Vector3 adjustedTarget { get; }
	Vector3 targetBounds { get; set; }
	bool forceMaxZoom { get; }
	float maxZoomOverride { get; }
	bool alwaysUseActualPos { get; set; }
	float influence { get; }
	int priority { get; set; }
	float priorityInfluence { get; }
	bool removeTarget { get; }
	bool active { get; set; }
	Color actualTargetColor { get; }
	Color adjustedTargetColor { get; }
	Color priorityAdjustedColor { get; }

	void UpdateTargetInfluence();
	void UpdateTargetPriorityInfluence();
	void Remove();
}
