namespace Shell
{
	public interface ILevelDataService : IService
	{
	}
}
