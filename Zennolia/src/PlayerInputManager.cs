using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One player's input: the sources bound to each action, and the hardware controls of the active
/// InControl device, and the rumble the controller plays. InputManager holds one per scheme or
/// player.
/// </summary>
public class PlayerInputManager
{
	public enum InputScheme
	{
		GrubbyMouse,
		PlayerOne
	}

	/// <summary>
	/// All sources bound to one action, read as one: edges and held state from any source, the
	/// strongest value and velocity.
	/// </summary>
	class ActionInput : iInputSource
	{
		public readonly List<iInputSource> sources = new List<iInputSource>();

		public bool isTriggered { get { return sources.Exists(s => s.isTriggered); } }
		public bool isReleased { get { return sources.Exists(s => s.isReleased); } }
		public bool isActive { get { return sources.Exists(s => s.isActive); } }

		public float value
		{
			get
			{
				float result = 0f;
				foreach (iInputSource source in sources)
				{
					if (Mathf.Abs(source.value) > Mathf.Abs(result)) result = source.value;
				}
				return result;
			}
		}

		public Vector2 velocity
		{
			get
			{
				Vector2 result = Vector2.zero;
				foreach (iInputSource source in sources)
				{
					if (source.velocity.sqrMagnitude > result.sqrMagnitude) result = source.velocity;
				}
				return result;
			}
		}

		public InputDeviceType inputDevice
		{
			get
			{
				iInputSource active = sources.Find(s => s.isActive);
				return active != null ? active.inputDevice : InputDeviceType.KeyboardAndMouse;
			}
		}

		public InputArchtypeControl controlID { get { return InputArchtypeControl.noInput; } }
	}

	/// <summary>A control of the active InControl device, by the same name.</summary>
	class HardwareInput : iInputSource
	{
		readonly InputArchtypeControl _control;

		public HardwareInput(InputArchtypeControl control)
		{
			_control = control;
		}

		InControl.InputControl Control
		{
			get
			{
				InControl.InputControlType type;
				Enum.TryParse(_control.ToString(), out type);
				return InControl.InputManager.ActiveDevice.GetControl(type);
			}
		}

		public bool isTriggered { get { return _control != InputArchtypeControl.noInput && Control.WasPressed; } }
		public bool isReleased { get { return _control != InputArchtypeControl.noInput && Control.WasReleased; } }
		public bool isActive { get { return _control != InputArchtypeControl.noInput && Control.IsPressed; } }
		public float value { get { return _control != InputArchtypeControl.noInput ? Control.Value : 0f; } }
		public Vector2 velocity { get { return new Vector2(value, 0f); } }
		public InputDeviceType inputDevice { get { return InputDeviceType.Gamepad; } }
		public InputArchtypeControl controlID { get { return _control; } }
	}

	readonly Dictionary<InputActions, ActionInput> _actions = new Dictionary<InputActions, ActionInput>();
	readonly Dictionary<InputArchtypeControl, HardwareInput> _hardware = new Dictionary<InputArchtypeControl, HardwareInput>();

	readonly List<ControllerRumbleEvent> _rumbleEvents = new List<ControllerRumbleEvent>();

	public InputDeviceType lastDeviceUsed = InputDeviceType.Touchscreen;

	public List<ControllerRumbleEvent> rumbleEvents
	{
		get { return _rumbleEvents; }
	}

	public void AddControllerRumbleEvent(ControllerRumbleEvent rumbleEvent)
	{
		if (!_rumbleEvents.Contains(rumbleEvent)) _rumbleEvents.Add(rumbleEvent);
	}

	ActionInput GetAction(InputActions action)
	{
		ActionInput input;
		if (!_actions.TryGetValue(action, out input))
		{
			_actions[action] = input = new ActionInput();
		}
		return input;
	}

	public void RegisterInputSourceWithAction(InputActions action, iInputSource source)
	{
		ActionInput input = GetAction(action);
		if (!input.sources.Contains(source))
		{
			input.sources.Add(source);
		}
	}

	public void DeregisterInputSourceWithAction(InputActions action, iInputSource source)
	{
		GetAction(action).sources.Remove(source);
	}

	public iInputSource CheckInput(InputActions action)
	{
		return GetAction(action);
	}

	/// <summary>A pressed hardware control makes the gamepad the last device used.</summary>
	public iInputSource CheckInput(InputArchtypeControl control)
	{
		HardwareInput input;
		if (!_hardware.TryGetValue(control, out input))
		{
			_hardware[control] = input = new HardwareInput(control);
		}
		if (input.isActive)
		{
			lastDeviceUsed = InputDeviceType.Gamepad;
		}
		return input;
	}

	/// <summary>True when the space shares a flag with the input manager's active space.</summary>
	public bool InputSpaceActive(InputSpaces inputSpace)
	{
		return ((int)inputSpace & (int)InputManager.Instance.activeInputSpace) != 0;
	}
}
