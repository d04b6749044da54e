namespace Shell
{
	public class AchievementDataService : BaseService, IAchievementDataService
	{
	}
}
