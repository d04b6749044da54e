namespace Shell
{
	public interface IObjectPoolService : IService
	{
	}
}
