/*
 * Declares the performance service, adding no members beyond BaseService.
 */
namespace Shell
{
	public class PerformanceService : BaseService, IPerformanceService
	{
	}
}
