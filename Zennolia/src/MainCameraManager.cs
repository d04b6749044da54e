using UnityEngine;

/// <summary>
/// Keeps the camera the level is seen through.
/// </summary>
public class MainCameraManager : Singleton<MainCameraManager>
{
	private Camera _mainCamera;

	/// <summary>
	/// The camera set here, else the scene's main camera.
	/// </summary>
	public Camera mainCamera
	{
		get { return _mainCamera ? _mainCamera : Camera.main; }
		set { _mainCamera = value; }
	}
}
