/*
 * Declares a support front end: FAQ and conversation screens, a notification count, push token
 * registration and payload handling, and the SDK language.
 */
using System.Collections.Generic;

namespace Shell
{
	public interface ISupportService : IService
	{
		void ShowFAQ ();
		void ShowSingleFAQ (string publishId);
		void ShowConversation ();
		int GetNotificationCount ();
		void RegisterDeviceToken ( string deviceToken );
		void HandlePushNotification ( Dictionary<string, object> table );
		void SetSDKLanguage( string language );
	}
}
