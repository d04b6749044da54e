using System;
using UnityEngine;

/// <summary>
/// Hands the engine's OnTriggerEnter on its object to the callbacks registered through UseHandler; it is
/// added with the first callback and removed with the last.
/// </summary>
public class OnTriggerEnterHandler : MonoBehaviour
{
	private Action<Collider> _callbacks;

	public static void UseHandler(GameObject target, bool active, Action<Collider> callback)
	{
		OnTriggerEnterHandler handler = target.GetComponent<OnTriggerEnterHandler>();
		if (active)
		{
			if (!handler)
			{
				handler = target.AddComponent<OnTriggerEnterHandler>();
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

	private void OnTriggerEnter(Collider other)
	{
		_callbacks?.Invoke(other);
	}
}
