using Shell;

namespace Zennolia
{
	/// <summary>
	/// Two upgrades side by side; the right one is null when only one is shown.
	/// </summary>
	public class UpgradesCompareContent : LoadoutItemsCompareContent
	{
		public UpgradeData upgradeDataLeft;
		public UpgradeData upgradeDataRight;

		/// <summary>
		/// True when the new content shows on the left the upgrade now on the right.
		/// </summary>
		public bool IsSwappingToLeft(UpgradesCompareContent content)
		{
			return upgradeDataRight != null && content.upgradeDataLeft != null && upgradeDataRight.Id == content.upgradeDataLeft.Id;
		}

		public bool IsSwappingToRight(UpgradesCompareContent content)
		{
			return upgradeDataLeft != null && content.upgradeDataRight != null && upgradeDataLeft.Id == content.upgradeDataRight.Id;
		}
	}
}
