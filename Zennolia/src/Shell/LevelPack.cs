using System;
using WyrmTale;

namespace Shell
{
	/// <summary>
	/// A pack of levels, from the "ExpertEpisodeData" game data table: the rewards of each episode,
	/// indexed by episode number minus one.
	/// </summary>
	public class LevelPack
	{
		public string id;
		public InventoryItemTemplate[][] rewards = new InventoryItemTemplate[0][];
		/// <summary>
		/// The ids of the pack's levels.
		/// </summary>
		public string[] levelIds = new string[0];

		public static explicit operator LevelPack(JSON json)
		{
			return new LevelPack
			{
				levelIds = json.ToArray<string>("levels", new string[0]),
				rewards = Array.ConvertAll(json.ToArray<JSON>("rewards", new JSON[0]),
					episode => Array.ConvertAll(episode.ToArray<JSON>("loot", new JSON[0]), item => new InventoryItemTemplate(item.ToString("item"), item.ToInt("amount"))))
			};
		}
	}
}
