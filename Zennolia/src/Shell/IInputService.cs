/*
 * Service contract that adds no members beyond those of IService.
 */
namespace Shell
{
	public interface IInputService : IService
	{
	}
}
