using System;
using Shell;

namespace Zennolia
{
	/// <summary>
	/// Data of PopupType.ResourceReward: an amount of one resource. Callback runs once the popup
	/// has hidden.
	/// </summary>
	public class ResourceRewardContent
	{
		public PlayerDataConstants.ResourceTemplateId resourceId;
		public int amount;
		protected Action _onDone;

		public ResourceRewardContent(PlayerDataConstants.ResourceTemplateId resourceId, int amount, Action onDone)
		{
			this.resourceId = resourceId;
			this.amount = amount;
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
