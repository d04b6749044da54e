/*
 * Service contract with one call that sets the music environment.
 */
namespace Shell
{
	public interface IMusicService : IService
	{
		void Set(MusicEnvironment environment);
	}
}
