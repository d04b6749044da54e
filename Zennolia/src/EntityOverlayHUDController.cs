using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The bars drawn over units in the world: life and shield bars, timer bars and class icons.
/// </summary>
public class EntityOverlayHUDController : Singleton<EntityOverlayHUDController>
{
	public class LifeBar
	{
		public float health = 1f;
		public float shields;
		public bool hasShields;
		public bool visible;
	}

	public Dictionary<GameObject, LifeBar> lifeBars = new Dictionary<GameObject, LifeBar>();
	public Dictionary<Entity, float> timerBars = new Dictionary<Entity, float>();
	public HashSet<Entity> hiddenClassIcons = new HashSet<Entity>();

	private LifeBar GetLifeBar(GameObject unit)
	{
		LifeBar bar;
		if (!lifeBars.TryGetValue(unit, out bar))
		{
			bar = new LifeBar();
			lifeBars.Add(unit, bar);
		}
		return bar;
	}

	public void UpdateHealthBar(GameObject unit, float healthPercentage, bool hasShields)
	{
		LifeBar bar = GetLifeBar(unit);
		bar.health = healthPercentage;
		bar.hasShields = hasShields;
		bar.visible = true;
	}

	public void UpdateShieldsBar(GameObject unit, float shieldPercentage)
	{
		LifeBar bar = GetLifeBar(unit);
		bar.shields = shieldPercentage;
		bar.visible = true;
	}

	public void HideLifeBar(GameObject unit)
	{
		GetLifeBar(unit).visible = false;
	}

	public void DeregisterLifeBar(GameObject unit)
	{
		lifeBars.Remove(unit);
	}

	public void HideClassIcon(Entity unit)
	{
		hiddenClassIcons.Add(unit);
	}

	public void UpdateTimerBar(Entity unit, float fillAmount)
	{
		timerBars[unit] = fillAmount;
	}

	public void HideTimerBar(Entity unit)
	{
		timerBars.Remove(unit);
	}

	/// <summary>
	/// The warp beacon's countdown bar: the beacon it shows over and how full it is; null while
	/// hidden.
	/// </summary>
	public GameObject warpBeaconBarTarget;

	public float warpBeaconBarFill;

	public bool warpBeaconBarRegistered = true;

	public void UpdateWarpBeaconBar(GameObject beacon, float fillAmount)
	{
		warpBeaconBarTarget = beacon;
		warpBeaconBarFill = fillAmount;
	}

	public void HideWarpBeaconBar()
	{
		warpBeaconBarTarget = null;
		warpBeaconBarFill = 0f;
	}

	/// <summary>
	/// The beacon is done: its bar is hidden for good.
	/// </summary>
	public void DeregisterWarpBeaconBar()
	{
		HideWarpBeaconBar();
		warpBeaconBarRegistered = false;
	}
}
