namespace Shell
{
	public class LevelDataService : BaseService, ILevelDataService
	{
	}
}
