namespace Shell
{
	public class LevelDirectorService : BaseService, ILevelDirectorService
	{
	}
}
