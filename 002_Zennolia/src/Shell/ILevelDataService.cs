namespace Shell
{
	public interface ILevelDataService : IService
	{
		ExpertEpisodeRotation expertEpisodeRotation { get; }

		LevelData GetLevelById(string levelId);
	}
}
