namespace Shell
{
	public interface IMissionService : IService
	{
	}
}
