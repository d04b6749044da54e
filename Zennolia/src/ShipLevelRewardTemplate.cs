/*
 * Reads per-level ship stat bonuses from JSON into a map from level number to ShipLevelModifiers.
 * Each modifiers entry turns its four absolute values into additive integer stat modifiers. The
 * "...Diff" delta values are parsed and stored but not included in that list.
 */
using System.Collections.Generic;
using WyrmTale;

public class ShipLevelRewardTemplate
{
	public ShipLevelRewardTemplate() { }

	public string EntityStatKey { get; set; }
	public int MaxLevel { get; set; }
	public Dictionary<int, ShipLevelModifiers> StatModifiers { get; set; }

	public static explicit operator ShipLevelRewardTemplate(JSON json)
	{
		var result = new ShipLevelRewardTemplate();
		result.EntityStatKey = json.ToString("entityStatKey");
		result.MaxLevel = json.ToInt("maxLevel");

		result.StatModifiers = new Dictionary<int, ShipLevelModifiers>();
		var statModifierJson = json.ToJSON("levelStatsMap");
		// Keys in "levelStatsMap" must be integer strings, otherwise int.Parse throws. Two keys
		// that parse to the same level, such as "1" and "01", make Add throw.
		foreach (var key in statModifierJson.fields.Keys)
		{
			int intKey = int.Parse(key);
			var value = (ShipLevelModifiers)statModifierJson.ToJSON(key);
			result.StatModifiers.Add(intKey, value);
		}

		return result;
	}
}

public class ShipLevelModifiers
{
	public int maxHealth;
	public int maxShield;
	public int primaryDamage;
	public int secondaryDamage;
	public int maxHealthDelta;
	public int maxShieldDelta;
	public int primaryDamageDelta;
	public int secondaryDamageDelta;

	public ShipLevelModifiers() {}

	/// <summary>
	/// Always returns four modifiers: max health, max shield, primary damage and secondary damage.
	/// The delta fields are not used.
	/// </summary>
	public List<EntityStatModifier> GetStatModifiers()
	{
		var result = new List<EntityStatModifier>();

		result.Add(new EntityStatModifier(EntityStatKeys.MaxHealth, (float) maxHealth));
		result.Add(new EntityStatModifier(EntityStatKeys.MaxShield, (float) maxShield));
		result.Add(new EntityStatModifier(EntityStatKeys.PrimaryDamage, (float) primaryDamage));
		result.Add(new EntityStatModifier(EntityStatKeys.SecondaryDamage, (float) secondaryDamage));

		// Every entry is marked as an integer stat applied by addition.
		for (int i = 0; i < result.Count; ++i)
		{
			result[i].valueType = StatType.Int;
			result[i].modifierType = StatModifierType.Add;
		}

		return result;
	}

	/// <summary>
	/// The absolute values are read under EntityStatKeys names, and the deltas under the
	/// "maxHealthDiff"-style keys also listed in PlayerDataConstants.
	/// </summary>
	public static explicit operator ShipLevelModifiers(JSON json)
	{
		return new ShipLevelModifiers
		{
			maxHealth = json.ToInt(EntityStatKeys.MaxHealth),
			maxShield = json.ToInt(EntityStatKeys.MaxShield),
			primaryDamage = json.ToInt(EntityStatKeys.PrimaryDamage),
			secondaryDamage = json.ToInt(EntityStatKeys.SecondaryDamage),
			maxHealthDelta = json.ToInt("maxHealthDiff"),
			maxShieldDelta = json.ToInt("maxShieldDiff"),
			primaryDamageDelta = json.ToInt("primaryDamageDiff"),
			secondaryDamageDelta = json.ToInt("secondaryDamageDiff"),
		};
	}
}
