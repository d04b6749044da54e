using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A practice target: counts the aim reticles locked on to it and shows its lock indicator while
/// any is.
/// </summary>
public class PracticeTargetScript : MonoBehaviour
{
	public GameObject lockedIndicator;

	protected List<JoystickAimReticleScript> _lockOns = new List<JoystickAimReticleScript>();

	public bool isLockedOn
	{
		get { return _lockOns.Count > 0; }
	}

	public void AddLockOn(JoystickAimReticleScript reticle)
	{
		if (!_lockOns.Contains(reticle))
		{
			_lockOns.Add(reticle);
		}
		UpdateIndicator();
	}

	/// <summary>
	/// A lock from something other than a reticle (a targeting beam).
	/// </summary>
	public void AddLockOn()
	{
		_lockOns.Add(null);
		UpdateIndicator();
	}

	/// <summary>Releases the oldest lock.</summary>
	public void RemoveLockOn()
	{
		if (_lockOns.Count > 0)
		{
			_lockOns.RemoveAt(0);
		}
		UpdateIndicator();
	}

	void UpdateIndicator()
	{
		if (lockedIndicator)
		{
			lockedIndicator.SetActive(isLockedOn);
		}
	}
}
