using System;

namespace Zennolia
{
	/// <summary>
	/// Data of a yes/no popup: title and message keys, what to call with the answer, and which of
	/// the two buttons show.
	/// </summary>
	public class ConfirmationContent
	{
		public string titleKey { get; protected set; }
		public string msgKey { get; protected set; }
		public bool showConfirmButton { get; protected set; }
		public bool showCancelButton { get; protected set; }
		protected Action<bool> _onConfirm;

		public ConfirmationContent(string titleKey, string msgKey, Action<bool> onConfirm, bool showConfirmButton, bool showCancelButton)
		{
			this.titleKey = titleKey;
			this.msgKey = msgKey;
			_onConfirm = onConfirm;
			this.showConfirmButton = showConfirmButton;
			this.showCancelButton = showCancelButton;
		}

		public void Callback(bool confirmed)
		{
			if (_onConfirm != null)
			{
				_onConfirm(confirmed);
			}
		}
	}
}
