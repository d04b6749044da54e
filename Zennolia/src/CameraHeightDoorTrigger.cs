using UnityEngine;

/// <summary>
/// Door trigger that leads the camera to a zone's height; its defaults are used by zones that
/// name no height.
/// </summary>
public class CameraHeightDoorTrigger : MonoBehaviour
{
	public static readonly float kDefaultTargetCameraHeight = 50.0f;
	public static readonly float kDefaultMaxCameraHeight = 90.0f;
}
