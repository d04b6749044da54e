/*
 * Service contract exposing a single Precache call beyond those of IService.
 */
namespace Shell
{
	public interface IObjectPoolService : IService
	{
		void Precache();
	}
}
