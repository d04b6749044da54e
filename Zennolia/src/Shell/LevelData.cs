using WyrmTale;

namespace Shell
{
	/// <summary>
	/// One story or expert mission level as listed in the game data "levels" table.
	/// </summary>
	public class LevelData
	{
		/// <summary>
		/// tutorialId of a level that is not part of the tutorial; the first tutorial mission is 0.
		/// </summary>
		public const int kNonTutorialMissionId = -1;

		public string id;
		public int episodeNumber;
		public bool isExpertMission;
		public int tutorialId = kNonTutorialMissionId;
		public string postTutorialKey;
		public int expReward;
		public string upgradeBlueprintId;
		public string crystalRewardId;

		/// <summary>
		/// The mission played in the level; null when the level data has none.
		/// </summary>
		public MissionData mission;

		public bool isTutorialLevel
		{
			get { return tutorialId != kNonTutorialMissionId; }
		}

		public static explicit operator LevelData(JSON json)
		{
			return new LevelData
			{
				id = json.ToString("id", string.Empty),
				episodeNumber = json.ToInt("episodeNumber", 0),
				isExpertMission = json.ToBoolean("isExpertMission", false),
				tutorialId = json.ToInt("tutorialId", kNonTutorialMissionId),
				postTutorialKey = json.ToString("postTutorialKey", string.Empty),
				expReward = json.ToInt("expReward", 0),
				upgradeBlueprintId = json.ToString("upgradeBlueprintId", string.Empty),
				crystalRewardId = json.ToString("crystalRewardId", string.Empty),
				mission = json.ContainsKey("mission") ? (MissionData)json.ToJSON("mission") : null
			};
		}
	}
}
