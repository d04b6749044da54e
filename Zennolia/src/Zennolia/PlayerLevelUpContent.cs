using System;

namespace Zennolia
{
	/// <summary>
	/// Data of PopupType.PlayerLevelUp: the level reached and its salvage and crash coin rewards.
	/// Callback runs once the popup has hidden.
	/// </summary>
	public class PlayerLevelUpContent
	{
		public int level;
		public int salvage;
		public int crashCoins;
		protected Action _onDone;

		public PlayerLevelUpContent(int level, int salvage, int crashCoins, Action onDone)
		{
			this.level = level;
			this.salvage = salvage;
			this.crashCoins = crashCoins;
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
