/*
 * Badge views are grouped under a "category/id" key. RegisterBadge adds a view to its key's list
 * and sets it visible unless the key is dismissed. DismissBadgeNotification records the key, can
 * store a player flag so the dismissal outlasts this session, and hides every view listed under
 * the key.
 */
using System.Collections.Generic;
using Zennolia;

namespace Shell
{
	/// <summary>
	/// Keeps the notification badges of the menus by category and id and shows each until its
	/// notification is dismissed.
	/// </summary>
	public class NotificationsService : BaseService, INotificationsService
	{
		protected Dictionary<string, List<NotificationBadge>> _badges = new Dictionary<string, List<NotificationBadge>>();
		protected HashSet<string> _dismissed = new HashSet<string>();

		protected static string Key(NotificationBadgeCategory category, string id)
		{
			// For example Inbox with id "42" gives "Inbox/42"; the player flag name puts
			// "badge-dismissed/" in front of this key.
			return category + "/" + id;
		}

		protected bool IsDismissed(string key)
		{
			// A key counts as dismissed if it was dismissed in this session or if its stored
			// player flag is set.
			return _dismissed.Contains(key) || ServicesManager.playerDataService.GetFlag("badge-dismissed/" + key);
		}

		public void RegisterBadge(NotificationBadgeCategory category, string id, NotificationBadge badge)
		{
			string key = Key(category, id);
			List<NotificationBadge> badges;
			if (!_badges.TryGetValue(key, out badges))
			{
				_badges[key] = badges = new List<NotificationBadge>();
			}
			badges.Add(badge);
			badge.SetVisible(!IsDismissed(key));
		}

		public void UnregisterBadge(NotificationBadgeCategory category, string id, NotificationBadge badge)
		{
			List<NotificationBadge> badges;
			if (_badges.TryGetValue(Key(category, id), out badges))
			{
				badges.Remove(badge);
			}
		}

		public void DismissBadgeNotification(NotificationBadgeCategory category, string id, bool persist)
		{
			string key = Key(category, id);
			_dismissed.Add(key);
			if (persist)
			{
				ServicesManager.playerDataService.SetFlag("badge-dismissed/" + key, true);
			}
			List<NotificationBadge> badges;
			if (_badges.TryGetValue(key, out badges))
			{
				foreach (NotificationBadge badge in badges)
				{
					if (badge != null)
					{
						badge.SetVisible(false);
					}
				}
			}
		}
	}
}
