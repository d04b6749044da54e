namespace Shell
{
	public interface INotificationsService : IService
	{
		void RegisterBadge(NotificationBadgeCategory category, string id, Zennolia.NotificationBadge badge);
		void UnregisterBadge(NotificationBadgeCategory category, string id, Zennolia.NotificationBadge badge);
		/// <summary>
		/// Hides the badges of the id; while dismissed, badges registered later under it stay
		/// hidden too. persist keeps the dismissal across runs, as a player flag.
		/// </summary>
		void DismissBadgeNotification(NotificationBadgeCategory category, string id, bool persist);
	}
}
