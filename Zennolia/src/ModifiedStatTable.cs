using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A copy of an entity's base stats with modifiers on top (loadout, level, consumables, auras).
/// </summary>
public class ModifiedStatTable : IStatTable
{
	protected Dictionary<string, float> _baseValues;
	protected List<EntityStatModifier> _modifiers = new List<EntityStatModifier>();

	public ModifiedStatTable(Dictionary<string, float> baseValues)
	{
		_baseValues = new Dictionary<string, float>(baseValues);
	}

	public void AddModifier(EntityStatModifier modifier)
	{
		_modifiers.Add(modifier);
	}

	public void AddModifiers(List<EntityStatModifier> modifiers)
	{
		if (modifiers != null)
		{
			_modifiers.AddRange(modifiers);
		}
	}

	/// <summary>
	/// Base value plus every Add modifier, times every Multiply modifier.
	/// </summary>
	public float GetFloat(string statKey)
	{
		float baseValue;
		_baseValues.TryGetValue(statKey, out baseValue);
		float sum = baseValue;
		float scale = 1f;
		for (int i = 0; i < _modifiers.Count; i++)
		{
			var modifier = _modifiers[i];
			if (modifier.statKey == statKey)
			{
				if (modifier.modifierType == StatModifierType.Multiply)
				{
					scale *= modifier.value;
				}
				else
				{
					sum += modifier.value;
				}
			}
		}
		return sum * scale;
	}

	public int GetInt(string statKey)
	{
		return Mathf.RoundToInt(GetFloat(statKey));
	}

	public bool GetBool(string statKey)
	{
		return GetFloat(statKey) != 0f;
	}

	/// <summary>
	/// A single figure for comparing ships: the sum of the four stats that ship levels raise.
	/// </summary>
	public int GetPowerLevel()
	{
		return Mathf.RoundToInt(GetFloat(EntityStatKeys.MaxHealth) + GetFloat(EntityStatKeys.MaxShield) + GetFloat(EntityStatKeys.PrimaryDamage) + GetFloat(EntityStatKeys.SecondaryDamage));
	}
}
