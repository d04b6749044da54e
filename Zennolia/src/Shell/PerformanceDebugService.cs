/*
 * Declares the performance debug service, adding no members beyond BaseService.
 */
namespace Shell
{
	public class PerformanceDebugService : BaseService, IPerformanceDebugService
	{
	}
}
