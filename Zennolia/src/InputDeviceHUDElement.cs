/*
 * Holds a HUD object, the device types it applies to and an enabled flag set by SetEnabled.
 */
using UnityEngine;

public class InputDeviceHUDElement : MonoBehaviour
{

	public GameObject hudElement;
	public InputDeviceType[] activeDevices = new InputDeviceType[0];
	protected bool _enabled;
	PlayerInputManager _inputManager;

	public void SetEnabled(bool enabled)
	{
		_enabled = enabled;
	}
}
