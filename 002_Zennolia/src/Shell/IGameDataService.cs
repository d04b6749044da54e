namespace Shell
{
	public interface IGameDataService : IService
	{
	}
}
