namespace Shell
{
	public interface IAchievementDataService : IService
	{
	}
}
