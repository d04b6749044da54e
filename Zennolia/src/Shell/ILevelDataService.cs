using System.Collections.Generic;

namespace Shell
{
	public interface ILevelDataService : IService
	{
		ExpertEpisodeRotation expertEpisodeRotation { get; }

		LevelData GetLevelById(string levelId);
		IDictionary<string, LevelData> allLevelsById { get; }
		/// <summary>
		/// The expert pack holding the level; null for a level of the story.
		/// </summary>
		LevelPack FindParentLevelPack(string levelId);
		/// <summary>
		/// The levels of an episode of a pack, in game data order; packId "levelData" is the story.
		/// </summary>
		List<LevelData> GetLevelsByEpisode(int episodeNumber, string packId);
	}
}
