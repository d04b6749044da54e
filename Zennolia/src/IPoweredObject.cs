using System;
using UnityEngine;

/// <summary>
/// An object the PoweredObjectManager switches on, steps through power levels and cuts off.
/// </summary>
public interface IPoweredObject
{
	GameObject ObjRoot { get; }

	Vector3 ObjectPos { get; }

	Action<int> OnPowerLevelChanged { get; set; }

	void EnableObject();

	void SetPowerLevel(int powerLevel);

	void CutMainPower();
}
