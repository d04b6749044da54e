namespace Shell
{
	public class GameDataService : BaseService, IGameDataService
	{
	}
}
