/*
 * Tracks whether an ability is active and which slot index it holds, and folds the live freeze
 * effects into one attack speed scalar. Adding or removing a freeze effect rebuilds the scalar
 * from the whole list. Detach deactivates the ability and resets the freeze state before the base
 * detach runs.
 */
using System.Collections.Generic;

/// <summary>
/// Base of the modules in an entity's ability slots (weapons, grabs, juke). Frozen slows its attack
/// speed: the strongest slow of the live freeze effects wins.
/// </summary>
public class AbilityModule : Module, IAbilityModule
{
	public enum AbilityType
	{
		None,
		PrimaryWeapon
	}

	public static IAbilityModule dummyModule = new DummyAbilityModule();

	public AbilityType abilityType;

	protected int _abilityIndex;
	protected bool _abilityActive;
	protected float _freezeAttackSpeedScalar = 1f;
	private List<FrozenStatusEffectData> _activeFrozenEffects = new List<FrozenStatusEffectData>();

	public bool abilityActive
	{
		get { return _abilityActive; }
	}

	public bool IsActivated
	{
		get { return _abilityActive; }
	}

	public int abilityIndex
	{
		get { return _abilityIndex; }
	}

	public void SetAbilityModuleIndex(int index)
	{
		_abilityIndex = index;
	}

	public override void Initialize()
	{
		base.Initialize();
		ApplyStatTable();
	}

	public virtual void ActivateAbility()
	{
		_abilityActive = true;
	}

	public virtual void DeactivateAbility()
	{
		_abilityActive = false;
	}

	public override void Detach()
	{
		DeactivateAbility();
		// Clearing the effects and the scalar lets a reattached module start unslowed.
		_activeFrozenEffects.Clear();
		_freezeAttackSpeedScalar = 1f;
		base.Detach();
	}

	public void AddFreezeElementModifier(FrozenStatusEffectData data)
	{
		_activeFrozenEffects.Add(data);
		UpdateFreezeElementModifiers();
	}

	public void RemoveFreezeElementModifier(FrozenStatusEffectData data)
	{
		// List.Remove drops one matching entry, so an effect added twice needs two removals.
		_activeFrozenEffects.Remove(data);
		UpdateFreezeElementModifiers();
	}

	private void UpdateFreezeElementModifiers()
	{
		// Starting at 0 ignores positive modifiers, and an empty list yields 1; modifiers -0.3 and
		// -0.5 give 1 + -0.5 = 0.5.
		float strongestReduction = 0f;
		foreach (FrozenStatusEffectData data in _activeFrozenEffects)
		{
			if (data._attackSpeedModifier < strongestReduction) strongestReduction = data._attackSpeedModifier;
		}
		_freezeAttackSpeedScalar = 1f + strongestReduction;
	}
}
