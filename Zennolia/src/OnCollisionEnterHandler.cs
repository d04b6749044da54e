using System;
using UnityEngine;

/// <summary>
/// Hands OnCollisionEnter of its GameObject to every handler registered through UseHandler.
/// </summary>
public class OnCollisionEnterHandler : GameObjectArgumentEventHandlerBase<Collision>
{
	public static void UseHandler(GameObject go, bool useHandler, Action<Collision> onHandler)
	{
		UseEventHandler<OnCollisionEnterHandler, Collision>(go, useHandler, onHandler);
	}

	void OnCollisionEnter(Collision collision)
	{
		SendEvent(collision);
	}
}
