using System;
using Shell;

namespace Zennolia
{
	/// <summary>
	/// Data of PopupType.CrossDeviceSelection: the account found for the player's sign-in, and what
	/// to call once the player has chosen.
	/// </summary>
	public class SocialSelectContent
	{
		public PublicProfile otherAccount { get; protected set; }
		protected Action _callback;

		public SocialSelectContent(PublicProfile otherAccount, Action callback)
		{
			this.otherAccount = otherAccount;
			_callback = callback;
		}

		public void Callback()
		{
			if (_callback != null)
			{
				_callback();
			}
		}
	}
}
