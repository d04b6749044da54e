using System;
using UnityEngine;

/// <summary>
/// Hands the engine's OnCollisionExit on its object to the callbacks registered through UseHandler; it is
/// added with the first callback and removed with the last.
/// </summary>
public class OnCollisionExitHandler : MonoBehaviour
{
	private Action<Collision> _callbacks;

	public static void UseHandler(GameObject target, bool active, Action<Collision> callback)
	{
		OnCollisionExitHandler handler = target.GetComponent<OnCollisionExitHandler>();
		if (active)
		{
			if (!handler)
			{
				handler = target.AddComponent<OnCollisionExitHandler>();
			}
			handler._callbacks -= callback;
			handler._callbacks += callback;
		}
		else if (handler)
		{
			handler._callbacks -= callback;
			if (handler._callbacks == null)
			{
				Destroy(handler);
			}
		}
	}

	private void OnCollisionExit(Collision other)
	{
		_callbacks?.Invoke(other);
	}
}
