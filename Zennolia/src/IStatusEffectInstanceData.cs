/// <summary>
/// One live instance of a status effect carried by a hit (pooled).
/// </summary>
public interface IStatusEffectInstanceData
{
	StatusEffects _type { get; }
	float InflictChance { get; set; }
	/// <summary>
	/// Set while a handler owns the instance, so recycling the hit leaves it alone.
	/// </summary>
	bool processing { get; set; }
	void Recycle();
	float GetRemainingLifetime();
	void ResetStartTime();
	void ResetLifetime();
	/// <summary>
	/// Merges a second instance of the same effect into this one and recycles it.
	/// </summary>
	void IncorporateAddedEffectInstance(IStatusEffectInstanceData newEffect);
	void ModifyImpactPerTag(Entity afflictedEntity);
}
