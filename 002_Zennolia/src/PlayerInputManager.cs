using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One player's input: the controls bound to each action, the last device used, and the rumble
/// the controller plays.
/// </summary>
public class PlayerInputManager
{
	/// <summary>
	/// What an action reads when no control is bound to it.
	/// </summary>
	private class NoInput : iInputSource
	{
		public float value { get { return 0f; } }
		public Vector2 velocity { get { return Vector2.zero; } }
		public InputDeviceType inputDevice { get { return InputDeviceType.Touchscreen; } }
	}

	private static readonly iInputSource _noInput = new NoInput();

	private Dictionary<InputActions, iInputSource> _sources = new Dictionary<InputActions, iInputSource>();
	private List<ControllerRumbleEvent> _rumbleEvents = new List<ControllerRumbleEvent>();

	public InputDeviceType lastDeviceUsed = InputDeviceType.Touchscreen;

	public List<ControllerRumbleEvent> rumbleEvents
	{
		get { return _rumbleEvents; }
	}

	public void RegisterInputSourceWithAction(InputActions action, iInputSource source)
	{
		_sources[action] = source;
	}

	public iInputSource CheckInput(InputActions action)
	{
		iInputSource source;
		if (!_sources.TryGetValue(action, out source)) return _noInput;
		lastDeviceUsed = source.inputDevice;
		return source;
	}

	public void AddControllerRumbleEvent(ControllerRumbleEvent rumbleEvent)
	{
		if (!_rumbleEvents.Contains(rumbleEvent)) _rumbleEvents.Add(rumbleEvent);
	}
}
