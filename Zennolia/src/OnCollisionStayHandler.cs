using System;
using UnityEngine;

/// <summary>
/// Hands OnCollisionStay of its GameObject to every handler registered through UseHandler.
/// </summary>
public class OnCollisionStayHandler : GameObjectArgumentEventHandlerBase<Collision>
{
	public static void UseHandler(GameObject go, bool useHandler, Action<Collision> onHandler)
	{
		UseEventHandler<OnCollisionStayHandler, Collision>(go, useHandler, onHandler);
	}

	void OnCollisionStay(Collision collision)
	{
		SendEvent(collision);
	}
}
