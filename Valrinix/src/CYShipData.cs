using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The AI's ship data. The static switches hold the global AI settings. An instance is one named
/// entry of Resources/CYShipData: a movement profile (one per tactical ship type, which the mover
/// uses) or a ship's dodges and dodge chances (copied by each ship that names it). Loading it also
/// loads the maneuvers of Resources/CYManeuvers.
/// </summary>
public class CYShipData
{
	public enum PlayerTargetingEnum : byte { Squad, SquadImmediate, Ship, ShipImmediate }

	public static float ShowFailSafe;
	public static bool PlayerInvisible;
	public static bool SpreadAlertOffscreen;
	public static bool DoNotReport;
	public static bool UseObjectPooling;

	private static readonly Dictionary<string, CYShipData> _entries = new Dictionary<string, CYShipData>();
	private static bool _loaded;

	public string Name;
	public float SpeedScale = 1f;
	public List<ShipDodgeRecord> Dodges = new List<ShipDodgeRecord>();
	public List<ShipDodgeChances> DodgeChances = new List<ShipDodgeChances>();

	/// <summary>
	/// The entry of that name, loading the data on first use; null when there is none.
	/// </summary>
	public static CYShipData Find(string name)
	{
		if (!_loaded)
			Setup(Resources.Load<TextAsset>("CYManeuvers"), Resources.Load<TextAsset>("CYShipData"));
		CYShipData data;
		return name != null && _entries.TryGetValue(name, out data) ? data : null;
	}

	/// <summary>
	/// Reads the maneuvers, then the entries: "profile name speed", "ship name", "dodge maneuver
	/// [range f] [angle a] [direction d] [boost]", "chance condition alone small large [tag]" and
	/// "weight dodge alone small large" for the chance above. A bad line is logged and skipped.
	/// </summary>
	public static void Setup(TextAsset maneuvers, TextAsset ships)
	{
		_entries.Clear();
		_loaded = true;
		if (maneuvers != null)
			Maneuver.Setup(maneuvers);
		if (ships == null)
			return;
		CYReader reader = new CYReader(ships.text, true);
		CYShipData data = null;
		ShipDodgeChances chances = null;
		while (reader.Next())
		{
			string[] t = reader.Tokens;
			try
			{
				switch (t[0])
				{
					case "profile":
					case "ship":
						data = new CYShipData { Name = t[1] };
						if (t.Length > 2)
							data.SpeedScale = float.Parse(t[2]);
						_entries[data.Name] = data;
						chances = null;
						break;
					case "dodge":
						Maneuver m = Maneuver.Find(t[1]);
						if (m == null)
							throw new ArgumentException("no maneuver " + t[1]);
						ShipDodgeRecord r = new ShipDodgeRecord(m);
						for (int i = 2; i < t.Length; i++)
							switch (t[i])
							{
								case "range": r.Range = float.Parse(t[++i]); break;
								case "angle": r.Angle = (ShipDodgeRecord.AngleEnum)Enum.Parse(typeof(ShipDodgeRecord.AngleEnum), t[++i]); break;
								case "direction": r.Direction = (ShipDodgeRecord.DirectionEnum)Enum.Parse(typeof(ShipDodgeRecord.DirectionEnum), t[++i]); break;
								case "boost": r.Boost = true; break;
								default: throw new ArgumentException(t[i]);
							}
						data.Dodges.Add(r);
						break;
					case "chance":
						chances = new ShipDodgeChances((ShipDodgeChances.ConditionEnum)Enum.Parse(typeof(ShipDodgeChances.ConditionEnum), t[1]), new[] { int.Parse(t[2]), int.Parse(t[3]), int.Parse(t[4]) }, data.Dodges.Count);
						if (t.Length > 5)
							chances.Tag = t[5];
						data.DodgeChances.Add(chances);
						break;
					case "weight":
						chances.SetWeights(int.Parse(t[1]), new[] { int.Parse(t[2]), int.Parse(t[3]), int.Parse(t[4]) });
						break;
					default:
						throw new ArgumentException(t[0]);
				}
			}
			catch (Exception e)
			{
				string err = string.Format("CYShipData.Setup: bad line '{0}' in {1}: {2}", string.Join(" ", t), ships.name, e.Message);
				CYTraceManager.ErrorLine(err);
				Debug.LogError(err);
			}
		}
	}
}
