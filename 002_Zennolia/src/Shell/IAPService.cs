namespace Shell
{
	public class IAPService : BaseService, IIAPService
	{
	}
}
