using System.Collections.Generic;
using UnityEngine;
using WyrmTale;

/// <summary>
/// Holds the base stat table of every entity, keyed by the lower-case entity stat key, and hands
/// out modifiable copies. The tables are loaded once at start and kept when the manager is
/// destroyed with a scene and built again.
/// </summary>
public class EntityStatManager : Singleton<EntityStatManager>
{
	/// <summary>
	/// Indexing a key it does not hold logs an error and answers null, as DirectDamage reads it.
	/// </summary>
	public class StatTables : Dictionary<string, IStatTable>
	{
		public new IStatTable this[string key]
		{
			get
			{
				IStatTable table;
				if (!TryGetValue(key, out table)) Debug.LogErrorFormat("[EntityStatManager] No stat table for '{0}'", key);
				return table;
			}
			set { base[key] = value; }
		}
	}

	protected static StatTables _baseStatTables = new StatTables();
	protected static Dictionary<string, Dictionary<string, float>> _baseValues = new Dictionary<string, Dictionary<string, float>>();

	public StatTables BaseStatTables
	{
		get { return _baseStatTables; }
	}

	/// <summary>
	/// Reads the game data "entityStatTables": one object per entity stat key, each mapping stat
	/// keys to numbers (true/false read as 1/0).
	/// </summary>
	public void LoadStatTables(JSON tables)
	{
		_baseStatTables.Clear();
		_baseValues.Clear();
		foreach (var entry in tables.fields)
		{
			var table = tables.ToJSON(entry.Key);
			var values = new Dictionary<string, float>();
			foreach (var stat in table.fields)
			{
				values[stat.Key] = stat.Value is bool ? ((bool)stat.Value ? 1f : 0f) : table.ToFloat(stat.Key);
			}
			_baseValues[entry.Key.ToLower()] = values;
			_baseStatTables[entry.Key.ToLower()] = new ModifiedStatTable(values);
		}
	}

	/// <summary>
	/// An unknown key logs an error and gives a table whose stats are all 0.
	/// </summary>
	public ModifiedStatTable CreateModifiableStatTable(string entityStatKey)
	{
		Dictionary<string, float> values;
		if (entityStatKey == null || !_baseValues.TryGetValue(entityStatKey.ToLower(), out values))
		{
			Debug.LogErrorFormat("[EntityStatManager] No stat table for '{0}'", entityStatKey);
			values = new Dictionary<string, float>();
		}
		return new ModifiedStatTable(values);
	}
}
