/*
 * Service class that adds no members of its own to BaseService.
 */
namespace Shell
{
	public class MissileExplosionService : BaseService, IMissileExplosionService
	{
	}
}
