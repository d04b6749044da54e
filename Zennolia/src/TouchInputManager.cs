using System.Collections.Generic;
using TouchScript;
using UnityEngine;

/// <summary>
/// Routes the touch manager's touches to the registered touch controls. A touch goes to the first
/// free control whose region holds it, when it begins or when it slides in; a control that
/// disables multi-touch takes none while another control holds a touch.
/// </summary>
public static class TouchInputManager
{
	static readonly List<TouchControl> _controls = new List<TouchControl>();
	static bool _listening;

	public static void RegisterTouchControl(TouchControl control)
	{
		if (!_listening)
		{
			_listening = true;
			TouchManager.Instance.TouchesBegan += (s, e) => Route(e, true);
			TouchManager.Instance.TouchesMoved += (s, e) => Route(e, false);
			TouchManager.Instance.TouchesEnded += (s, e) => End(e);
			TouchManager.Instance.TouchesCancelled += (s, e) => End(e);
		}
		if (!_controls.Contains(control))
		{
			_controls.Add(control);
		}
	}

	public static void DeregisterTouchControl(TouchControl control)
	{
		_controls.Remove(control);
	}

	/// <summary>TouchScript gives screen pixels with y up; controls work in GUI space.</summary>
	public static Vector2 ToGUISpace(Vector2 screenPosition)
	{
		return new Vector2(screenPosition.x, Screen.height - screenPosition.y);
	}

	static void Route(TouchEventArgs e, bool began)
	{
		foreach (TouchPoint touch in e.TouchPoints)
		{
			Vector2 position = ToGUISpace(touch.Position);
			TouchControl owner = _controls.Find(c => c.touchId == touch.Id);
			if (owner != null)
			{
				owner.MoveTouch(position);
				continue;
			}
			if (began && InputManager.Exists)
			{
				foreach (PlayerInputManager player in InputManager.Instance._PlayerInputManagers)
				{
					player.lastDeviceUsed = InputDeviceType.Touchscreen;
				}
			}
			bool anyHeld = _controls.Exists(c => c.hasTouchPending);
			foreach (TouchControl control in _controls.ToArray())
			{
				if (!control.hasTouchPending && control.Contains(position) && !(control._multiTouchDisabled && anyHeld))
				{
					control.BeginTouch(touch.Id, position, began);
					break;
				}
			}
		}
	}

	static void End(TouchEventArgs e)
	{
		foreach (TouchPoint touch in e.TouchPoints)
		{
			foreach (TouchControl control in _controls)
			{
				if (control.touchId == touch.Id)
				{
					control.EndTouch();
				}
			}
		}
	}
}
