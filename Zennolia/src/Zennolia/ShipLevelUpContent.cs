using System;

namespace Zennolia
{
	/// <summary>
	/// Data of PopupType.ShipLevelUp: the ship and the levels it went between. Callback runs once
	/// the popup has hidden.
	/// </summary>
	public class ShipLevelUpContent
	{
		public string shipTemplateId;
		public int oldLevel;
		public int newLevel;
		protected Action _onDone;

		public ShipLevelUpContent(string shipTemplateId, int oldLevel, int newLevel, Action onDone)
		{
			this.shipTemplateId = shipTemplateId;
			this.oldLevel = oldLevel;
			this.newLevel = newLevel;
			_onDone = onDone;
		}

		public void Callback()
		{
			if (_onDone != null)
			{
				_onDone();
			}
		}
	}
}
