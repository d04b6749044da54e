namespace Shell
{
	public interface IIAPService : IService
	{
	}
}
