using System;
using UnityEngine;

/// <summary>
/// Hands OnTriggerStay of its GameObject to every handler registered through UseHandler.
/// </summary>
public class OnTriggerStayHandler : GameObjectArgumentEventHandlerBase<Collider>
{
	public static void UseHandler(GameObject go, bool useHandler, Action<Collider> onHandler)
	{
		UseEventHandler<OnTriggerStayHandler, Collider>(go, useHandler, onHandler);
	}

	void OnTriggerStay(Collider collider)
	{
		SendEvent(collider);
	}
}
