/*
 * Declares the mood service type, with no members beyond BaseService.
 */
namespace Shell
{
	public class MoodService : BaseService, IMoodService
	{
	}
}
