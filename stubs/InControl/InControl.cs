// Stands in for the InControl library: the device profile base the game's unknown-device profile
// derives from, and the input devices whose controls a run sets as the hardware would.
using System.Collections.Generic;
using UnityEngine;

namespace InControl
{
	public enum InputControlType
	{
		None,
		LeftStickX, LeftStickY, RightStickX, RightStickY,
		Action1, Action2, Action3, Action4,
		LeftBumper, RightBumper, LeftTrigger, RightTrigger,
		Start, Select,
		Analog0 = 100, Analog19 = Analog0 + 19,
		Button0 = 200, Button19 = Button0 + 19
	}

	public enum InputControlSourceType { Button, Analog }

	public struct InputControlSource
	{
		public InputControlSourceType SourceType;
		public int Index;
	}

	public class InputControlMapping
	{
		public string Handle;
		public InputControlSource Source;
		public InputControlType Target;
	}

	public class UnityInputDeviceProfile
	{
		public string Name;
		public string Meta;
		public float Sensitivity = 1f;
		public float LowerDeadZone;
		public string[] SupportedPlatforms;
		public string[] JoystickNames;
		public InputControlMapping[] AnalogMappings = new InputControlMapping[0];
		public InputControlMapping[] ButtonMappings = new InputControlMapping[0];

		public virtual bool IsKnown
		{
			get { return true; }
		}

		public static InputControlSource Analog(int index)
		{
			return new InputControlSource { SourceType = InputControlSourceType.Analog, Index = index };
		}

		public static InputControlSource Button(int index)
		{
			return new InputControlSource { SourceType = InputControlSourceType.Button, Index = index };
		}
	}

	/// <summary>One control of a device. A value set between frames is pressed from the next frame.</summary>
	public class InputControl
	{
		float _value;
		int _pressedFrame = -1, _releasedFrame = -1;

		public float Value { get { return _value; } }
		public bool IsPressed { get { return _value != 0f; } }
		public bool WasPressed { get { return _pressedFrame == Time.frameCount; } }
		public bool WasReleased { get { return _releasedFrame == Time.frameCount; } }

		public void UpdateWithValue(float value)
		{
			if (value != 0f && _value == 0f)
			{
				_pressedFrame = Time.frameCount + 1;
			}
			else if (value == 0f && _value != 0f)
			{
				_releasedFrame = Time.frameCount + 1;
			}
			_value = value;
		}
	}

	public class InputDevice
	{
		readonly Dictionary<InputControlType, InputControl> _controls = new Dictionary<InputControlType, InputControl>();

		public string Name;

		public InputDevice(string name)
		{
			Name = name;
		}

		public InputControl GetControl(InputControlType type)
		{
			InputControl control;
			if (!_controls.TryGetValue(type, out control))
			{
				_controls[type] = control = new InputControl();
			}
			return control;
		}

		/// <summary>The hardware reports a control's new value.</summary>
		public void UpdateWithValue(InputControlType type, float value)
		{
			GetControl(type).UpdateWithValue(value);
			InputManager.ActiveDevice = this;
		}
	}

	public static class InputManager
	{
		static readonly List<InputDevice> _devices = new List<InputDevice>();
		static InputDevice _activeDevice;

		/// <summary>A device with no controls set while no device is attached.</summary>
		public static InputDevice ActiveDevice
		{
			get { return _activeDevice ?? (_activeDevice = new InputDevice("None")); }
			internal set { _activeDevice = value; }
		}

		public static IList<InputDevice> Devices { get { return _devices; } }

		public static void AttachDevice(InputDevice device)
		{
			_devices.Add(device);
			_activeDevice = device;
		}

		public static void DetachDevice(InputDevice device)
		{
			_devices.Remove(device);
			if (_activeDevice == device)
			{
				_activeDevice = _devices.Count > 0 ? _devices[0] : null;
			}
		}
	}
}
