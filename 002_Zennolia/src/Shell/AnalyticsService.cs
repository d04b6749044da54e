namespace Shell
{
	public class AnalyticsService : BaseService, IAnalyticsService
	{
	}
}
