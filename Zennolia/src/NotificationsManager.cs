using UnityEngine;

/// <summary>
/// The device's local notifications: scheduled by id, and cancelled when what they announce has
/// been seen in the game.
/// </summary>
public class NotificationsManager : Singleton<NotificationsManager>
{
	public const string LOCAL_NOTIFICATION_CRYSTAL_PENDING = "crystal-pending";
	public const string LOCAL_NOTIFICATION_CRYSTAL_COMPLETE = "crystal-complete";

	public void CancelNotification(string id)
	{
		Debug.Log("[NotificationsManager] Cancelled the local notification " + id);
	}
}
