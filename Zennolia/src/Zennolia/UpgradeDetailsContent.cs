using Shell;

namespace Zennolia
{
	/// <summary>
	/// Data of PopupType.UpgradeDetails: the upgrade's template, and the player's upgrade if owned.
	/// </summary>
	public class UpgradeDetailsContent
	{
		public UpgradeTemplate upgradeTemplate { get; protected set; }
		public UpgradeData upgradeData { get; protected set; }

		public UpgradeDetailsContent(UpgradeTemplate upgradeTemplate, UpgradeData upgradeData = null)
		{
			this.upgradeTemplate = upgradeTemplate;
			this.upgradeData = upgradeData;
		}
	}
}
