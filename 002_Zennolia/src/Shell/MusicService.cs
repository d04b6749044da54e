namespace Shell
{
	public class MusicService : BaseService, IMusicService
	{
	}
}
