/// <summary>
/// Stands in an empty or out-of-range ability slot: never active, does nothing.
/// </summary>
public class DummyAbilityModule : IAbilityModule
{
	public bool abilityActive { get { return false; } }

	public void ActivateAbility() { }

	public void DeactivateAbility() { }

	public void AddFreezeElementModifier(FrozenStatusEffectData data) { }

	public void RemoveFreezeElementModifier(FrozenStatusEffectData data) { }

	public void ApplyStatTable() { }
}
