/*
 * A singleton that tracks registered powered objects and broadcasts power events. Objects register
 * while inactive. ActivatePoweredObjects works once until power is cut, enables every object at
 * the current level and switches the music to the boss theme. Each successful DisableObject
 * removes one object and raises the level shared by the rest. CutMainPower cuts power to every
 * remaining object, forgets them and queues the saved level theme.
 */
using System;
using System.Collections.Generic;

public class PoweredObjectManager : Singleton<PoweredObjectManager>
{
	public Action OnMainPowerEnabled;

	public Action OnMainPowerCut;

	public Action<IPoweredObject> OnPoweredObjectAdded;

	public Action<IPoweredObject> OnPoweredObjectRemoved;

	public Action OnPoweredObjectsEnabled;

	private bool _activated;

	private MusicManager.MusicThemes _levelTheme;

	private List<IPoweredObject> _poweredObjects = new List<IPoweredObject>();

	/// <summary>
	/// Starts at 1 and rises by one for each removed object. Turrets subtract 1 from it to choose
	/// an ability slot.
	/// </summary>
	private int _currPowerLevel = 1;

	public override bool DestroyOnLoad
	{
		get
		{
			return true;
		}
	}

	public bool objectsEnabled => _activated;

	public void RegisterPoweredObj(IPoweredObject poweredObj)
	{
		_poweredObjects.Add(poweredObj);
		OnPoweredObjectAdded?.Invoke(poweredObj);
	}

	public void ActivatePoweredObjects()
	{
		if (!_activated)
		{
			_activated = true;
			EnableObjects();
			_levelTheme = Singleton<MusicManager>.Instance._curMusicTheme;
			Singleton<MusicManager>.Instance.SetMusicTheme(MusicManager.MusicThemes.MechBoss, MusicManager.ThemeTransitionType.FadeOut);
			Singleton<MusicManager>.Instance.SendProgramChange(MusicManager.MusicTrigger.BossFightStart, otherObjectsInTrigger: false);
		}
	}

	private void EnableObjects()
	{
		for (int i = 0; i < _poweredObjects.Count; i++)
		{
			IPoweredObject poweredObject = _poweredObjects[i];
			poweredObject.EnableObject();
			poweredObject.SetPowerLevel(_currPowerLevel);
		}
		OnPoweredObjectsEnabled?.Invoke();
	}

	public void DisableObject(IPoweredObject poweredObj)
	{
		// Remove returns false for an unknown or already removed object, so a repeat call changes
		// nothing. This matters because a turret can reach here from both CutBrainPower and
		// Detach.
		if (!_poweredObjects.Remove(poweredObj))
		{
			return;
		}
		OnPoweredObjectRemoved?.Invoke(poweredObj);
		_currPowerLevel++;
		foreach (IPoweredObject poweredObject in _poweredObjects)
		{
			poweredObject.SetPowerLevel(_currPowerLevel);
			poweredObject.OnPowerLevelChanged?.Invoke(_currPowerLevel);
		}
	}

	public void EnableMainPower()
	{
		OnMainPowerEnabled?.Invoke();
	}

	public void CutMainPower()
	{
		for (int i = 0; i < _poweredObjects.Count; i++)
		{
			_poweredObjects[i].CutMainPower();
		}
		// Cleared without raising OnPoweredObjectRemoved, so removal listeners do not run for
		// these objects.
		_poweredObjects.Clear();
		_activated = false;
		OnMainPowerCut?.Invoke();
		if (Singleton<MusicManager>.Instance._curMusicTheme == MusicManager.MusicThemes.MechBoss)
		{
			Singleton<MusicManager>.Instance.SendProgramChange(MusicManager.MusicTrigger.BossFightComplete, otherObjectsInTrigger: false);
			Singleton<MusicManager>.Instance.QueueMusicTheme(_levelTheme);
		}
	}
}
