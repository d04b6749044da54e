/*
 * Service contract exposing one call that creates the Valrinix manager.
 */
namespace Shell
{
	public interface IValrinixService : IService
	{
		void CreateValrinixManager();
	}
}
