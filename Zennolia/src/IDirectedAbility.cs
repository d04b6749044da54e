using UnityEngine;

/// <summary>
/// An ability fired along a given heading.
/// </summary>
public interface IDirectedAbility
{
	void ActivateAbility(Vector3 heading);
}
