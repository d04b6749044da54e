namespace Shell
{
	public interface INotificationsService : IService
	{
	}
}
