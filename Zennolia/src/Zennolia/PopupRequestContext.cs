using System;

namespace Zennolia
{
	/// <summary>
	/// Data of PopupRequest.Show: the popup to show and the check that PopupController asks
	/// before it hides it (none = it may always close).
	/// </summary>
	public class PopupRequestContext
	{
		public PopupType type;
		public Func<PopupRequest> tryDismiss;

		public PopupRequestContext(PopupType type, Func<PopupRequest> tryDismiss = null)
		{
			this.type = type;
			this.tryDismiss = tryDismiss;
		}
	}
}
