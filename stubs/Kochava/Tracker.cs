// Stand-in for the Kochava analytics SDK (Kochava.Tracker): it keeps its configuration and the
// consent handler, and records and sends nothing.
using System;

namespace Kochava
{
	public enum DebugLogLevel
	{
		DebugLogLevelNone
	}

	public static class Tracker
	{
		public static class Config
		{
			public static string appGuid { get; private set; }
			public static bool intelligentConsentManagement { get; private set; }
			public static DebugLogLevel logLevel { get; private set; }

			public static void SetAppGuid(string appGuid) { Config.appGuid = appGuid; }
			public static void SetIntelligentConsentManagement(bool enabled) { intelligentConsentManagement = enabled; }
			public static void SetLogLevel(DebugLogLevel logLevel) { Config.logLevel = logLevel; }
		}

		private static Action _consentStatusChangeHandler;

		public static bool initialized { get; private set; }

		public static void SetConsentStatusChangeHandler(Action handler)
		{
			_consentStatusChangeHandler = handler;
		}

		public static void Initialize()
		{
			initialized = true;
		}

		/// <summary>
		/// What the SDK does when the user's consent status changes: it calls the app's handler.
		/// </summary>
		public static void ConsentStatusChanged()
		{
			if (_consentStatusChangeHandler != null)
			{
				_consentStatusChangeHandler();
			}
		}
	}
}
