namespace Shell
{
	public interface IValrinixService : IService
	{
	}
}
