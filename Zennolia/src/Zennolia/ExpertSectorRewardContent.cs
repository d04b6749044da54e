namespace Zennolia
{
	/// <summary>
	/// Data of PopupType.ExpertSectorReward: the expert pack and the episode whose reward was won.
	/// </summary>
	public class ExpertSectorRewardContent
	{
		public string levelPackId;
		public string episode;

		public ExpertSectorRewardContent(string levelPackId, string episode)
		{
			this.levelPackId = levelPackId;
			this.episode = episode;
		}
	}
}
