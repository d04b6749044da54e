/*
 * Holds one player quest's progress as sent in JSON: its key, tracked stat, difficulty, quantity,
 * sector and the active, completed, claimed and unlocked states.
 */
using WyrmTale;
using System;

namespace Shell
{
	public class QuestData
	{
		public QuestData() { }

		public string QuestKey { get; set; }
		public string StatName { get; set; }
		public QuestDifficulty Difficulty { get; set; }
		public long Quantity { get; set; }
		public int Sector { get; set; }
		public bool Active { get; set; }
		public bool Completed { get; set; }
		public bool Claimed { get; set; }
		public bool Unlocked { get; set; }

		/// <summary>
		/// Difficulty is parsed case-sensitively with no fallback. Any string that is not exactly a
		/// QuestDifficulty name makes Enum.Parse throw. QuestTemplate's conversion, by contrast,
		/// ignores case and defaults to "Easy".
		/// </summary>
		public static explicit operator QuestData(JSON json)
		{
			return new QuestData
			{
				QuestKey = json.ToString("questKey"),
				StatName = json.ToString("statName"),
				Difficulty = (QuestDifficulty)Enum.Parse(typeof(QuestDifficulty), json.ToString("difficulty")),
				Quantity = json.ToLong("quantity"),
				Sector = json.ToInt("sector"),
				Active = json.ToBoolean("active"),
				Claimed = json.ToBoolean("claimed"), 
				Completed = json.ToBoolean("completed"),
				Unlocked = json.ToBoolean("unlocked")
			};
		}
	}
}
