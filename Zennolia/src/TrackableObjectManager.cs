using System.Collections.Generic;
using UnityEngine;

public class TrackableObjectManager : Singleton<TrackableObjectManager>
{
	/// <summary>
	/// True while the path-finding grid is being rebuilt; objects wait before changing it.
	/// </summary>
	public static bool gridGraphUpdating;

	/// <summary>
	/// Adds the tracked objects driven by the CY AI in the dungeon (-1: open space), only the active
	/// ones when activeOnly.
	/// </summary>
	public static void GetTrackedValrinixObjects(List<TrackableObject> found, bool activeOnly, int dungeonID)
	{
		foreach (TrackableObject trackable in Object.FindObjectsOfType<TrackableObject>())
			if (trackable.dungeonID == dungeonID && (!activeOnly || trackable.isActive) && trackable.GetComponentInChildren<ShipAIBase>())
				found.Add(trackable);
	}

	/// <summary>
	/// How far outside the screen a point lies, in world units along the screen's x and y (zero on
	/// screen). The viewport point is clamped onto the screen.
	/// </summary>
	public Vector2 GetDistanceFromScreenEdge(Vector3 worldPoint, ref Vector2 viewportPoint)
	{
		Camera camera = GameCameraManager.GetGameCameraController().primaryCamera;
		float depth = Vector3.Distance(camera.transform.position, worldPoint);
		float height = 2f * depth * Mathf.Tan(camera.fieldOfView * 0.5f * Mathf.Deg2Rad);
		float width = height * camera.aspect;
		Vector2 clamped = new Vector2(Mathf.Clamp01(viewportPoint.x), Mathf.Clamp01(viewportPoint.y));
		Vector2 distance = new Vector2(Mathf.Abs(viewportPoint.x - clamped.x) * width, Mathf.Abs(viewportPoint.y - clamped.y) * height);
		viewportPoint = clamped;
		return distance;
	}
}
