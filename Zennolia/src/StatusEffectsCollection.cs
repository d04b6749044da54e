/// <summary>
/// Names for how status effects are applied.
/// </summary>
public static class StatusEffectsCollection
{
	public static class StatusEffectTiming
	{
		/// <summary>
		/// Applied again all the time it lasts: an effect port's sustained mode.
		/// </summary>
		public const EffectPortStatusEffect.StatusEffectMode Continuous = EffectPortStatusEffect.StatusEffectMode.Sustained;
	}
}
