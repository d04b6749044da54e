using System;

namespace Zennolia
{
	/// <summary>
	/// Data of PopupType.ErrorMessage: a title key, the message text, whether it can be closed, and
	/// what to call when closed.
	/// </summary>
	public class ErrorMessageContent
	{
		public string titleKey { get; protected set; }
		public string message { get; protected set; }
		public bool showCloseButton { get; protected set; }
		public Action onClose { get; protected set; }

		public ErrorMessageContent(string titleKey, string message, bool showCloseButton, Action onClose)
		{
			this.titleKey = titleKey;
			this.message = message;
			this.showCloseButton = showCloseButton;
			this.onClose = onClose;
		}
	}
}
