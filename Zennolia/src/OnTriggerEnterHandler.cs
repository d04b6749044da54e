using System;
using UnityEngine;

/// <summary>
/// Hands OnTriggerEnter of its GameObject to every handler registered through UseHandler.
/// </summary>
public class OnTriggerEnterHandler : GameObjectArgumentEventHandlerBase<Collider>
{
	public static void UseHandler(GameObject go, bool useHandler, Action<Collider> onHandler)
	{
		UseEventHandler<OnTriggerEnterHandler, Collider>(go, useHandler, onHandler);
	}

	void OnTriggerEnter(Collider collider)
	{
		SendEvent(collider);
	}
}
