using System;

namespace Shell
{
	/// <summary>
	/// Inbox messages shown together under one subject until they expire.
	/// </summary>
	public class InboxMessageGroup
	{
		public InboxMessage[] InboxMessages { get; set; } = new InboxMessage[0];
		public string Subject { get; set; }
		public DateTime ExpiresAt { get; set; }

		/// <summary>
		/// The time left on server time; zero once it has passed.
		/// </summary>
		public static string GetFormattedLifetimeString(InboxMessageGroup messageGroup)
		{
			TimeSpan left = messageGroup.ExpiresAt - Network.serverDateTime;
			return Zennolia.ZennoliaSettings.FormatDuration(left > TimeSpan.Zero ? left : TimeSpan.Zero);
		}
	}
}
