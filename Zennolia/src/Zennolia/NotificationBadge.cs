using UnityEngine;

namespace Zennolia
{
	/// <summary>
	/// The dot on a button that tells of something new behind it, shown by the notifications
	/// service until the player has seen it.
	/// </summary>
	public class NotificationBadge : MonoBehaviour
	{
		public const string kPrefabPath = "UI/NotificationBadge";

		public static NotificationBadge Create(RectTransform atAnchor)
		{
			NotificationBadge badge = null;
			var prefab = Resources.Load<NotificationBadge>(kPrefabPath);
			if (prefab != null)
			{
				GameObject go = Instantiate(prefab.gameObject);
				go.transform.SetParent(atAnchor, false);
				badge = go.GetComponent<NotificationBadge>();
			}
			return badge;
		}

		public void SetVisible(bool visible)
		{
			gameObject.SetActive(visible);
		}
	}
}
