using System;
using WyrmTale;

namespace Shell
{
	/// <summary>
	/// What a droid class gives its ship: one stat modifier per entry, growing with the droid's
	/// level. From the "DroidClass" game data table.
	/// </summary>
	public class DroidClassData
	{
		/// <summary>
		/// A stat modifier worth baseValue at level 1 and perLevel more for each level above.
		/// </summary>
		public class LevelModifier
		{
			public string statKey;
			public float baseValue;
			public float perLevel;

			public EntityStatModifier GetModifierAtLevel(long level)
			{
				return new EntityStatModifier(statKey, baseValue + perLevel * Math.Max(0, level - 1));
			}
		}

		public DroidClass Class;
		public LevelModifier[] Modifiers = new LevelModifier[0];

		public static explicit operator DroidClassData(JSON json)
		{
			return new DroidClassData
			{
				Modifiers = Array.ConvertAll(json.ToArray<JSON>("modifiers"), m => new LevelModifier
				{
					statKey = m.ToString("stat"),
					baseValue = m.ToFloat("base"),
					perLevel = m.ToFloat("perLevel")
				})
			};
		}
	}
}
