using System.Collections.Generic;
using strange.extensions.context.api;
using strange.extensions.dispatcher.eventdispatcher.api;
using UnityEngine;

namespace Shell
{
	/// <summary>
	/// Player support: FAQ, conversations with support and their push notifications. No support
	/// desk is reachable here, so the FAQ and conversation views only log; the service keeps the
	/// device token, the language and the count of unread support replies, and dispatches
	/// SupportEvent.Update when that count changes.
	/// </summary>
	public class SupportService : BaseService, ISupportService
	{
		public const string CROSS_DEVICE_FAQ_ID = "cross-device";

		[Inject(ContextKeys.CONTEXT_DISPATCHER)]
		public IEventDispatcher dispatcher { get; set; }

		protected string _deviceToken;
		protected string _language;
		protected int _notificationCount;

		public void ShowFAQ()
		{
			Debug.Log("[SupportService]ShowFAQ");
		}

		public void ShowSingleFAQ(string publishId)
		{
			Debug.Log(string.Format("[SupportService]ShowSingleFAQ; '{0}'.", publishId));
		}

		/// <summary>
		/// Opening the conversation reads every reply.
		/// </summary>
		public void ShowConversation()
		{
			Debug.Log("[SupportService]ShowConversation");
			SetNotificationCount(0);
		}

		public int GetNotificationCount()
		{
			return _notificationCount;
		}

		public void RegisterDeviceToken(string deviceToken)
		{
			_deviceToken = deviceToken;
		}

		public void HandlePushNotification(Dictionary<string, object> table)
		{
			SetNotificationCount(_notificationCount + 1);
		}

		public void SetSDKLanguage(string language)
		{
			_language = language;
		}

		protected void SetNotificationCount(int count)
		{
			if (count != _notificationCount)
			{
				_notificationCount = count;
				dispatcher.Dispatch(SupportEvent.Update, count);
			}
		}
	}
}
