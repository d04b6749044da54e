namespace Shell
{
	public class ValrinixService : BaseService, IValrinixService
	{
	}
}
