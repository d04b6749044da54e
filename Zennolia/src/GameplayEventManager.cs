using System;
using System.Collections.Generic;

/// <summary>
/// Hands gameplay events (damage taken, kills, projectile hits) to the listeners of their type, then
/// returns the pooled event.
/// </summary>
public static class GameplayEventManager
{
	private static Dictionary<Type, Delegate> _listeners = new Dictionary<Type, Delegate>();

	public static void AddListener<T>(Action<T> listener)
	{
		Delegate current;
		_listeners.TryGetValue(typeof(T), out current);
		_listeners[typeof(T)] = Delegate.Combine(current, listener);
	}

	public static void RemoveListener<T>(Action<T> listener)
	{
		Delegate current;
		if (_listeners.TryGetValue(typeof(T), out current)) _listeners[typeof(T)] = Delegate.Remove(current, listener);
	}

	public static void SendGameplayEvent<T>(T gameplayEvent) where T : ReusableObjectBase<T>, new()
	{
		Delegate listeners;
		if (_listeners.TryGetValue(typeof(T), out listeners) && listeners != null) ((Action<T>)listeners)(gameplayEvent);
		gameplayEvent.Recycle();
	}
}
