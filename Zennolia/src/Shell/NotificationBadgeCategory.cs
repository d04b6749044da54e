/*
 * Menu areas whose badges NotificationsService keys by category and id.
 */
namespace Shell
{
	public enum NotificationBadgeCategory
	{
		Shop,
		Inbox,
		Droids,
		Upgrades,
	}
}
