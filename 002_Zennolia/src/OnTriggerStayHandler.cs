using System;
using UnityEngine;

/// <summary>
/// Hands the engine's OnTriggerStay on its object to the callbacks registered through UseHandler; it is
/// added with the first callback and removed with the last.
/// </summary>
public class OnTriggerStayHandler : MonoBehaviour
{
	private Action<Collider> _callbacks;

	public static void UseHandler(GameObject target, bool active, Action<Collider> callback)
	{
		OnTriggerStayHandler handler = target.GetComponent<OnTriggerStayHandler>();
		if (active)
		{
			if (!handler)
			{
				handler = target.AddComponent<OnTriggerStayHandler>();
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

	private void OnTriggerStay(Collider other)
	{
		_callbacks?.Invoke(other);
	}
}
