namespace Shell
{
	/// <summary>
	/// One tier of a feat: the stat quantity to reach, its place among the tiers of the feat, and
	/// the reward.
	/// </summary>
	public class AchievementTemplate
	{
		public string Id { get; set; }
		public string Title { get; set; }
		public string Description { get; set; }
		public int Order { get; set; }
		public long Quantity { get; set; }
		public InventoryItemTemplate[] Reward { get; set; }
	}
}
