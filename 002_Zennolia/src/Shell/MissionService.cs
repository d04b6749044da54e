namespace Shell
{
	public class MissionService : BaseService, IMissionService
	{
	}
}
