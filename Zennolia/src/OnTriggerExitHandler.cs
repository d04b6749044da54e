using System;
using UnityEngine;

/// <summary>
/// Hands OnTriggerExit of its GameObject to every handler registered through UseHandler.
/// </summary>
public class OnTriggerExitHandler : GameObjectArgumentEventHandlerBase<Collider>
{
	public static void UseHandler(GameObject go, bool useHandler, Action<Collider> onHandler)
	{
		UseEventHandler<OnTriggerExitHandler, Collider>(go, useHandler, onHandler);
	}

	void OnTriggerExit(Collider collider)
	{
		SendEvent(collider);
	}
}
