using UnityEngine;

/// <summary>
/// The right-eye camera of a stereo rig, beside the main camera.
/// </summary>
public class RightEyeCamera : MonoBehaviour
{
	public Camera _RightEyeCam;
}
