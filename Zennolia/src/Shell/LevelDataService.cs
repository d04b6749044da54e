/*
 * Answers level queries by scanning the game data service's level list and expert packs on each
 * call; nothing is cached. A pack id of "levelData" selects levels that are not expert missions,
 * and any other id selects the levels listed in that expert pack.
 */
using System.Collections.Generic;

namespace Shell
{
	/// <summary>
	/// The levels of the game data, by id.
	/// </summary>
	public class LevelDataService : BaseService, ILevelDataService
	{
		[Inject] public IGameDataService gameDataService { get; set; }

		public ExpertEpisodeRotation expertEpisodeRotation { get; protected set; } = new ExpertEpisodeRotation();

		public IDictionary<string, LevelData> allLevelsById
		{
			get
			{
				// A new dictionary is built on each read; when two levels share an id, the later
				// one in the list is kept.
				var levels = new Dictionary<string, LevelData>();
				foreach (LevelData level in gameDataService.GetLevels())
				{
					levels[level.id] = level;
				}
				return levels;
			}
		}

		public LevelPack FindParentLevelPack(string levelId)
		{
			foreach (LevelPack pack in gameDataService.GetExpertEpisodePacks())
			{
				// The first pack in enumeration order that lists the id is returned.
				if (System.Array.IndexOf(pack.levelIds, levelId) >= 0)
				{
					return pack;
				}
			}
			return null;
		}

		public List<LevelData> GetLevelsByEpisode(int episodeNumber, string packId)
		{
			LevelPack pack = packId == "levelData" ? null : gameDataService.GetExpertEpisodePack(packId);
			// If the pack lookup gives null for an unknown id, this filter falls back to the
			// non-expert levels of the episode.
			return gameDataService.GetLevels().FindAll(level => level.episodeNumber == episodeNumber
				&& (pack == null ? !level.isExpertMission : System.Array.IndexOf(pack.levelIds, level.id) >= 0));
		}

		/// <summary>
		/// Null for an unknown id.
		/// </summary>
		public LevelData GetLevelById(string levelId)
		{
			// Returns the first level in game data order whose id matches.
			return gameDataService.GetLevels().Find(level => level.id == levelId);
		}
	}
}
