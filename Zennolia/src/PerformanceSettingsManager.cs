/*
 * Keeps which costly-effect switches are off and tells a toggle's subscribers when SetToggleActive
 * really changes it. Subscriptions are static, so handlers can register before any instance
 * exists, while the set of switched-off toggles belongs to the instance.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// Switches for costly effects; components subscribe to hear when one is switched.
/// </summary>
public class PerformanceSettingsManager : Singleton<PerformanceSettingsManager>
{
	public enum PerformanceToggles
	{
		BulletParticleEffects,
		BulletHitEffects,
		BulletLights,
		EngineEffects,
		VisionCones
	}

	/// <summary>
	/// One combined delegate per toggle; unsubscribing the last handler leaves a null entry, which
	/// SetToggleActive skips.
	/// </summary>
	private static Dictionary<PerformanceToggles, Action<PerformanceToggles, bool>> _subscribers = new Dictionary<PerformanceToggles, Action<PerformanceToggles, bool>>();
	/// <summary>
	/// Only switched-off toggles are stored, so every toggle starts active.
	/// </summary>
	private HashSet<PerformanceToggles> _inactiveToggles = new HashSet<PerformanceToggles>();

	public static void SubscribeToToggleEvent(PerformanceToggles toggle, Action<PerformanceToggles, bool> handler)
	{
		Action<PerformanceToggles, bool> handlers;
		_subscribers.TryGetValue(toggle, out handlers);
		// A missing key leaves handlers null, and null plus handler is just handler.
		_subscribers[toggle] = handlers + handler;
	}

	public static void UnsubscribeFromToggleEvent(PerformanceToggles toggle, Action<PerformanceToggles, bool> handler)
	{
		Action<PerformanceToggles, bool> handlers;
		if (_subscribers.TryGetValue(toggle, out handlers)) _subscribers[toggle] = handlers - handler;
	}

	public bool ToggleIsActive(PerformanceToggles toggle)
	{
		return !_inactiveToggles.Contains(toggle);
	}

	public void SetToggleActive(PerformanceToggles toggle, bool active)
	{
		// Setting a toggle to the state it already has returns early, so subscribers hear only
		// real changes.
		if (active == ToggleIsActive(toggle)) return;
		if (active) _inactiveToggles.Remove(toggle);
		else _inactiveToggles.Add(toggle);
		Action<PerformanceToggles, bool> handlers;
		if (_subscribers.TryGetValue(toggle, out handlers) && handlers != null) handlers(toggle, active);
	}
}
