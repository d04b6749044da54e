/*
 * Declares the pause service, adding no members beyond BaseService.
 */
namespace Shell
{
	public class PauseService : BaseService, IPauseService
	{
	}
}
