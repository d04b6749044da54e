/*
 * Declares the service type; it adds no members beyond BaseService.
 */
namespace Shell
{
	public class MonoBehaviourUpdateService : BaseService, IMonoBehaviourUpdateService
	{
	}
}
