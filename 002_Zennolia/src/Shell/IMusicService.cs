namespace Shell
{
	public interface IMusicService : IService
	{
	}
}
