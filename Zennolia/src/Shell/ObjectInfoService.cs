/*
 * Declares the object info service, adding no members beyond BaseService.
 */
namespace Shell
{
	public class ObjectInfoService : BaseService, IObjectInfoService
	{
	}
}
