using UnityEngine;

/// <summary>
/// Follows how far an object is from the screen. Trackable objects near the screen become camera
/// targets; an object far offscreen turns inactive (its IOffscreenToggle components are told).
/// </summary>
public class TrackableObject : MonoBehaviour
{
	public bool trackableByCamera = true;
	public bool isVisible = true;
	public bool forceCameraPullback;
	public float cameraZoomOverride;
	public bool alwaysTrackActualPosition;
	public int cameraTargetRank;
	public bool hasLoSToCamTarget = true;
	public float deactivateDistanceFromScreen = 100f;
	public int dungeonID;

	public float distanceFromScreenEdge;
	/// <summary>Degrees in the XZ plane from +X: the direction from the screen centre to the object.</summary>
	public float angleToCenter;

	public event System.Action<TrackableObject> OnCameOnscreen;
	public event System.Action<int> OnDungeonChanged;
	public event System.Action<TrackableObject, int, int, int> OnCellChanged;
	public bool isOnscreen { get; private set; }
	public bool isActive { get; private set; } = true;
	public bool isTracking { get; private set; } = true;
	/// <summary>The cell of the level's dungeon the object is in (dungeonID 0); null in open space (-1).</summary>
	private LevelCell _cell;

	private void Update()
	{
		Level level = Singleton<LevelDirector>.Exists ? LevelDirector.Instance.level : null;
		LevelCell newCell = level != null && level.dungeon != null ? level.dungeon.GetCellFromPosition(transform.position) : null;
		if (dungeonID != (newCell != null ? 0 : -1))
		{
			dungeonID = newCell != null ? 0 : -1;
			if (OnDungeonChanged != null) OnDungeonChanged(dungeonID);
		}
		if (newCell != _cell)
		{
			_cell = newCell;
			if (OnCellChanged != null) OnCellChanged(this, dungeonID, _cell != null ? _cell.data.x : -1, _cell != null ? _cell.data.y : -1);
		}
		GameCameraController cameraController = GameCameraManager.GetGameCameraController();
		if (!cameraController) return;
		Camera camera = cameraController.primaryCamera;
		Vector2 viewportPoint = camera.WorldToViewportPoint(transform.position);
		bool wasOnscreen = isOnscreen;
		isOnscreen = viewportPoint.x >= 0f && viewportPoint.x <= 1f && viewportPoint.y >= 0f && viewportPoint.y <= 1f;
		angleToCenter = Mathf.Atan2(viewportPoint.y - 0.5f, viewportPoint.x - 0.5f) * Mathf.Rad2Deg;
		if (isOnscreen && !wasOnscreen && OnCameOnscreen != null) OnCameOnscreen(this);
		distanceFromScreenEdge = TrackableObjectManager.Instance.GetDistanceFromScreenEdge(transform.position, ref viewportPoint).magnitude;
		SetActive(distanceFromScreenEdge <= deactivateDistanceFromScreen);
		if (isTracking && trackableByCamera && isVisible && cameraController.cameraFocuser)
		{
			DynamicCameraFocuser.AddCameraObjectTarget(this);
		}
	}

	private void SetActive(bool active)
	{
		if (isActive == active) return;
		isActive = active;
		foreach (Component toggle in GetComponentsInChildren(typeof(IOffscreenToggle)))
		{
			(toggle as IOffscreenToggle).ToggleTrackableObjectActive(active);
		}
	}

	public void DisableTracking()
	{
		isTracking = false;
	}
}
