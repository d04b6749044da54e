using System;
using UnityEngine;

/// <summary>
/// Hands OnCollisionExit of its GameObject to every handler registered through UseHandler.
/// </summary>
public class OnCollisionExitHandler : GameObjectArgumentEventHandlerBase<Collision>
{
	public static void UseHandler(GameObject go, bool useHandler, Action<Collision> onHandler)
	{
		UseEventHandler<OnCollisionExitHandler, Collision>(go, useHandler, onHandler);
	}

	void OnCollisionExit(Collision collision)
	{
		SendEvent(collision);
	}
}
