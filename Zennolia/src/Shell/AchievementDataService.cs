namespace Shell
{
	/// <summary>
	/// The player's achievement stats, kept in the player's profile.
	/// </summary>
	public class AchievementDataService : BaseService, IAchievementDataService
	{
		[Inject] public IPlayerDataService playerDataService { get; set; }

		public void SetAchievementStat(string statKey, long value)
		{
			playerDataService.SetAchievementStat(statKey, value);
		}
	}
}
