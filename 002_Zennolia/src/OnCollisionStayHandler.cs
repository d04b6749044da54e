using System;
using UnityEngine;

/// <summary>
/// Hands the engine's OnCollisionStay on its object to the callbacks registered through UseHandler; it is
/// added with the first callback and removed with the last.
/// </summary>
public class OnCollisionStayHandler : MonoBehaviour
{
	private Action<Collision> _callbacks;

	public static void UseHandler(GameObject target, bool active, Action<Collision> callback)
	{
		OnCollisionStayHandler handler = target.GetComponent<OnCollisionStayHandler>();
		if (active)
		{
			if (!handler)
			{
				handler = target.AddComponent<OnCollisionStayHandler>();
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

	private void OnCollisionStay(Collision other)
	{
		_callbacks?.Invoke(other);
	}
}
