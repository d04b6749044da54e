using UnityEngine;

/// <summary>
/// Plays inspector-set shakes on the game camera.
/// </summary>
public class CameraShakeManager : Singleton<CameraShakeManager>
{
	public void PlayShakeEvent(SimpleCameraShakeEvent settings)
	{
		DynamicCameraFocuser.AddCameraShakeEvent(CameraShakeEvent.NewCameraShakeEvent(settings, transform.position));
	}
}
