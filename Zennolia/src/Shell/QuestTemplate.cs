/*
 * Builds a quest definition from JSON: description, stat, difficulty, quantity, sector restriction
 * and a loot list converted to InventoryItemTemplate rewards. The quest type is not read from the
 * JSON but derived from the stat string through a fixed table.
 */
using UnityEngine;
using WyrmTale;
using System;
using TableEntry = System.Collections.Generic.KeyValuePair<string, object>;

namespace Shell
{
	public class QuestTemplate
	{
		public QuestTemplate() { }

		/// <summary>
		/// None is the fallback when a stat key is not recognised.
		/// </summary>
		public enum QuestType
		{
			None,
			KillBugs,
			KillImperials,
			KillRaiders,
			KillAttackDroids,
			KillDefenseDroids,
			KillSpeedDroids,
			WinOffensiveDogfight,
			EarnOffensiveTrophies,
			CompleteMissionNoUpgrades,
			CompleteMissionNoDamage,
			CompleteMissionAsMech,
			CompleteMissionAsFighter,
		}

		public string Id { get; set; }
		public string Description { get; set; }
		public string StatName { get; set; }
		public QuestType Type { get; set; }
		public int Quantity { get; set; }
		public QuestDifficulty Difficulty { get; set; }
		public bool SectorRestricted { get; set; }
		public InventoryItemTemplate[] Reward { get; set; }

		/// <summary>
		/// Id is not read here and stays null until a caller sets it.
		/// </summary>
		public static explicit operator QuestTemplate(JSON json)
		{
			var result = new QuestTemplate();
			result.Description = json.ToString("desc");
			result.StatName = json.ToString("stat");
			result.Type = GetQuestTypeFromStat(result.StatName);
			// Parsing ignores case, so "easy" and "EASY" match the same member. A missing field
			// falls back to "Easy".
			result.Difficulty = (QuestDifficulty)Enum.Parse(typeof(QuestDifficulty), json.ToString("difficulty", "Easy"), true);
			result.SectorRestricted = json.ToBoolean("sectorRestricted");
			result.Quantity = json.ToInt("quantity");

			// Reward has one entry per loot element, so an empty loot array gives an empty Reward.
			var loot = json.ToArray<JSON>("loot");

			var rewardResult = new InventoryItemTemplate[loot.Length];
			for (int i = 0; i < loot.Length; i++)
			{
				rewardResult[i] = (InventoryItemTemplate) loot[i];
			}
			result.Reward = rewardResult;

			return result;
		}

		/// <summary>
		/// Match is exact and case-sensitive. An unknown key logs an error and returns None instead
		/// of throwing, so the template still loads. Example: "bugs-killed" gives KillBugs, but
		/// "Bugs-Killed" gives None.
		/// </summary>
		public static QuestType GetQuestTypeFromStat(string statKey)
		{
			switch (statKey)
			{
				case "bugs-killed":
					return QuestType.KillBugs;
				case "imperials-killed":
					return QuestType.KillImperials;
				case "raiders-killed":
					return QuestType.KillRaiders;
				case "attack-droids-killed":
					return QuestType.KillAttackDroids;
				case "defense-droids-killed":
					return QuestType.KillDefenseDroids;
				case "speed-droids-killed":
					return QuestType.KillSpeedDroids;
				case "offense-battles-won":
					return QuestType.WinOffensiveDogfight;
				case "offense-trophies-earned":
					return QuestType.EarnOffensiveTrophies;
				case "missions-completed-no-upgrades":
					return QuestType.CompleteMissionNoUpgrades;
				case "missions-completed-no-damage":
					return QuestType.CompleteMissionNoDamage;
				case "missions-completed-as-mech":
					return QuestType.CompleteMissionAsMech;
				case "missions-completed-as-fighter":
					return QuestType.CompleteMissionAsFighter;
				default:
					Debug.LogErrorFormat("[ERROR] Unable to determine QuestType from stat key {0}", statKey);
					return QuestType.None;
			}
		}
	}
}
