namespace Shell
{
	/// <summary>
	/// The levels of the game data, by id.
	/// </summary>
	public class LevelDataService : BaseService, ILevelDataService
	{
		[Inject] public IGameDataService gameDataService { get; set; }

		public ExpertEpisodeRotation expertEpisodeRotation { get; protected set; } = new ExpertEpisodeRotation();

		/// <summary>
		/// Null for an unknown id.
		/// </summary>
		public LevelData GetLevelById(string levelId)
		{
			return gameDataService.GetLevels().Find(level => level.id == levelId);
		}
	}
}
