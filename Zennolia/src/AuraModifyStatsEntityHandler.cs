using System.Collections.Generic;

/// <summary>
/// The stat changes that auras of nearby units put on an entity, kept apart for allied and enemy
/// auras and summed per stat key.
/// </summary>
public class AuraModifyStatsEntityHandler
{
	protected Entity _entity;
	private Dictionary<string, float> _allyModifiers = new Dictionary<string, float>();
	private Dictionary<string, float> _enemyModifiers = new Dictionary<string, float>();

	public AuraModifyStatsEntityHandler(Entity entity)
	{
		_entity = entity;
	}

	/// <summary>
	/// An aura entering (positive) or leaving (the same value negated).
	/// </summary>
	public void ApplyAuraEffect(string statKey, float value, bool fromAlly)
	{
		Dictionary<string, float> modifiers = fromAlly ? _allyModifiers : _enemyModifiers;
		float current;
		modifiers.TryGetValue(statKey, out current);
		modifiers[statKey] = current + value;
		_entity._statsBeingModifiedByAura = _allyModifiers.Count + _enemyModifiers.Count > 0;
	}

	public float GetAppliedAuraEffectAllyModifierValue(string statKey)
	{
		float value;
		return _allyModifiers.TryGetValue(statKey, out value) ? value : 0f;
	}

	public float GetAppliedAuraEffectEnemyModifierValue(string statKey)
	{
		float value;
		return _enemyModifiers.TryGetValue(statKey, out value) ? value : 0f;
	}
}
