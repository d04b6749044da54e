namespace Shell
{
	public interface ILevelDirectorService : IService
	{
	}
}
