namespace Shell
{
	public class NotificationsService : BaseService, INotificationsService
	{
	}
}
