/// <summary>
/// A module whose ability can be switched on and off and can take freeze-effect modifiers.
/// </summary>
public interface IAbilityModule : IModule
{
	bool abilityActive { get; }

	void ActivateAbility();

	void DeactivateAbility();

	void AddFreezeElementModifier(FrozenStatusEffectData data);

	void RemoveFreezeElementModifier(FrozenStatusEffectData data);
}
