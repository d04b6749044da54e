/*
 * An empty service; BaseService reports full progress after one frame.
 */
namespace Shell
{
	public class FeatService : BaseService, IFeatService
	{
	}
}
