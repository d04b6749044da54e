using UnityEngine;

/// <summary>
/// The game camera rig: the camera that draws the play field and the focuser that moves it.
/// </summary>
public class GameCameraController : MonoBehaviour
{
	public Camera primaryCamera;
	public DynamicCameraFocuser cameraFocuser;

	private void Awake()
	{
		if (!primaryCamera) primaryCamera = GetComponentInChildren<Camera>();
		if (!cameraFocuser) cameraFocuser = GetComponentInChildren<DynamicCameraFocuser>();
	}
}
