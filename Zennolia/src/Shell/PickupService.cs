/*
 * Declares the pickup service, adding no members beyond BaseService.
 */
namespace Shell
{
	public class PickupService : BaseService, IPickupService
	{
	}
}
