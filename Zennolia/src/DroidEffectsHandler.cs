using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps the droid effects each entity shows (trails, deflect flashes, recharges): triggered ones
/// show until released or hidden.
/// </summary>
public static class DroidEffectsHandler
{
	private static Dictionary<Entity, HashSet<DroidAbilityType>> _activeEffects = new Dictionary<Entity, HashSet<DroidAbilityType>>();

	/// <summary>
	/// Starts a mission with no droid effect showing.
	/// </summary>
	public static void Initalize()
	{
		_activeEffects.Clear();
	}

	public static bool IsEffectActive(Entity entity, DroidAbilityType type)
	{
		HashSet<DroidAbilityType> effects;
		return entity != null && _activeEffects.TryGetValue(entity, out effects) && effects.Contains(type);
	}

	public static void TriggerEffect(Entity entity, DroidAbilityType type, Transform effectTransform, bool persistent = false)
	{
		if (entity == null) return;
		HashSet<DroidAbilityType> effects;
		if (!_activeEffects.TryGetValue(entity, out effects))
		{
			effects = new HashSet<DroidAbilityType>();
			_activeEffects.Add(entity, effects);
		}
		effects.Add(type);
	}

	public static void ReleaseEffect(Entity entity, DroidAbilityType type, Transform effectTransform)
	{
		HideEffect(entity, type);
	}

	public static void HideEffect(Entity entity, DroidAbilityType type)
	{
		HashSet<DroidAbilityType> effects;
		if (entity != null && _activeEffects.TryGetValue(entity, out effects)) effects.Remove(type);
	}

	public static void UnregisterDroidEffects(Entity entity)
	{
		if (entity != null) _activeEffects.Remove(entity);
	}
}
