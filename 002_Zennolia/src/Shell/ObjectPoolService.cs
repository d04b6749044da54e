namespace Shell
{
	public class ObjectPoolService : BaseService, IObjectPoolService
	{
	}
}
