using System;
using Shell;

namespace Zennolia
{
	/// <summary>
	/// A ResourceReward of upgrade blueprint fragments: the upgrade and the fragments gained.
	/// </summary>
	public class UpgradeRewardContent : ResourceRewardContent
	{
		public UpgradeData upgradeData;

		public UpgradeRewardContent(UpgradeData upgradeData, int fragmentCount, Action onDone)
			: base(default(PlayerDataConstants.ResourceTemplateId), fragmentCount, onDone)
		{
			this.upgradeData = upgradeData;
		}
	}
}
