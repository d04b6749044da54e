using System.Collections.Generic;
using System.Globalization;

/// <summary>
/// One change to one entity stat, applied by a ModifiedStatTable.
/// </summary>
public class EntityStatModifier
{
	public string statKey;
	public float value;
	public StatType valueType = StatType.Float;
	public StatModifierType modifierType = StatModifierType.Add;

	public EntityStatModifier(string statKey, float value)
	{
		this.statKey = statKey;
		this.value = value;
	}

	/// <summary>
	/// Parses "statKey:value" (Add) or "statKey:xvalue" (Multiply), e.g. "maxHealth:10" or
	/// "primaryDamage:x1.5". Malformed entries are skipped with an error; a null array gives an empty
	/// one.
	/// </summary>
	public static EntityStatModifier[] Array(string[] modifierStrings)
	{
		var result = new List<EntityStatModifier>();
		if (modifierStrings != null)
		{
			for (int i = 0; i < modifierStrings.Length; i++)
			{
				string[] parts = modifierStrings[i].Split(':');
				float amount;
				bool multiply = parts.Length == 2 && parts[1].StartsWith("x");
				string number = parts.Length == 2 ? (multiply ? parts[1].Substring(1) : parts[1]) : null;
				if (number != null && float.TryParse(number, NumberStyles.Float, CultureInfo.InvariantCulture, out amount))
				{
					var modifier = new EntityStatModifier(parts[0].Trim(), amount);
					modifier.modifierType = multiply ? StatModifierType.Multiply : StatModifierType.Add;
					result.Add(modifier);
				}
				else
				{
					UnityEngine.Debug.LogErrorFormat("[EntityStatModifier] Unable to parse modifier '{0}'", modifierStrings[i]);
				}
			}
		}
		return result.ToArray();
	}
}
