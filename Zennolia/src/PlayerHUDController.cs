/*
 * Keeps the player's HUD state in public fields that callers write through small setters: bars,
 * warnings, last damage, portrait states, status-effect warnings, enemy droid bars and salvage.
 * Nothing here draws; each method stores its arguments, so whatever reads these fields sees the
 * latest call. InitializeMissionHUD clears per-mission state but leaves bars, damage and portraits
 * as they were.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The player's HUD: health and shield bars with their warnings, the last damage shown, the
/// portraits, the status-effect warnings and the enemy droid life bars.
/// </summary>
public class PlayerHUDController : Singleton<PlayerHUDController>
{
	public float health;
	public float maxHealth;
	public float shields;
	public float maxShields;
	public bool healthWarning;
	public bool shieldsWarning;
	public bool shieldsRecharging;
	public float shieldsRechargeDelay;
	public float lastHealthDamage;
	public float lastShieldsDamage;
	public bool portraitLeftShown = true;
	public PortraitState portraitLeft;
	public PortraitState portraitRight;
	public AnimatorOverrideController portraitRightAnimator;
	public AnimatorOverrideController portraitLeftAnimator;
	/// <summary>
	/// A set, so adding a warning that is already shown changes nothing, and one Remove clears it
	/// however many times it was added.
	/// </summary>
	public HashSet<StatusEffects> statusEffectWarnings = new HashSet<StatusEffects>();
	/// <summary>
	/// Keyed by droid entity; a repeat update overwrites its percentage, and a droid stays until
	/// DeregisterEnemyDroidPortrait or InitializeMissionHUD removes it.
	/// </summary>
	public Dictionary<Entity, float> enemyDroidLifeBars = new Dictionary<Entity, float>();

	public void UpdateHealthHUD(float currentHealth, float maximumHealth)
	{
		health = currentHealth;
		maxHealth = maximumHealth;
	}

	public void UpdateShieldsHUD(float currentShields, float maximumShields)
	{
		shields = currentShields;
		maxShields = maximumShields;
	}

	public void ToggleHealthWarning(bool on)
	{
		healthWarning = on;
	}

	public void ToggleShieldsWarning(bool on)
	{
		shieldsWarning = on;
	}

	public void ToggleShieldsRecharging(bool recharging, float delay = 0f)
	{
		shieldsRecharging = recharging;
		// The delay is stored even when recharging is false, so stopping the recharge without
		// passing a delay resets it to 0.
		shieldsRechargeDelay = delay;
	}

	public void ShowHealthDamage(float damage, bool animate)
	{
		// The value replaces the previous damage rather than adding to it; hits of 5 then 3 leave
		// 3.
		lastHealthDamage = damage;
	}

	public void ShowShieldsDamage(float damage, bool animate)
	{
		lastShieldsDamage = damage;
	}

	public void TogglePortraitLeft(bool shown)
	{
		portraitLeftShown = shown;
	}

	/// <summary>The animations the left (player) portrait plays.</summary>
	public void SetPortraitLeft(AnimatorOverrideController animator)
	{
		portraitLeftAnimator = animator;
	}

	public void UpdatePortraitLeft(PortraitState state)
	{
		portraitLeft = state;
	}

	/// <summary>
	/// Back to the idle portrait.
	/// </summary>
	public void ResetPortraitLeft()
	{
		portraitLeft = PortraitState.Idle;
	}

	public void UpdatePortraitRight(AnimatorOverrideController animator, PortraitState state)
	{
		portraitRightAnimator = animator;
		portraitRight = state;
	}

	public void AddStatusEffectWarning(StatusEffects effect)
	{
		statusEffectWarnings.Add(effect);
	}

	public void RemoveStatusEffectWarning(StatusEffects effect)
	{
		statusEffectWarnings.Remove(effect);
	}

	public void UpdateEnemyDroidLifeBar(Entity droid, float percentage)
	{
		enemyDroidLifeBars[droid] = percentage;
	}

	public void DeregisterEnemyDroidPortrait(Entity droid)
	{
		enemyDroidLifeBars.Remove(droid);
	}

	public int salvageCount;

	/// <summary>
	/// Readies the HUD for a new mission: no salvage, warnings or enemy droid bars yet.
	/// </summary>
	public void InitializeMissionHUD()
	{
		salvageCount = 0;
		healthWarning = false;
		shieldsWarning = false;
		statusEffectWarnings.Clear();
		enemyDroidLifeBars.Clear();
	}

	public void UpdateSalvageCounter(int spaceBucks)
	{
		salvageCount = spaceBucks;
	}
}
