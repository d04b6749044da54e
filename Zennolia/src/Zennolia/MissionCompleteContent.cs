namespace Zennolia
{
	/// <summary>
	/// Data of PopupType.MissionComplete: the results of a mission and the experience the player
	/// and the ship had before it, so the popup can tally the gains.
	/// </summary>
	public class MissionCompleteContent
	{
		public bool wasSuccessful;
		public string levelId;
		public long playerLevel;
		public long playerExpOld;
		public int playerExpGained;
		public long shipLevel;
		public long shipExpOld;
		public int shipExpGained;
		public int salvageGained;
		public float clearTimeSeconds;
		public bool didFindCrystal;
		public bool expertMissionRewardObtained;
		public string killedBy;
		public long[] consumableIds;

		public MissionCompleteContent(bool wasSuccessful, string levelId, long playerLevel, long playerExpOld, int playerExpGained, long shipLevel, long shipExpOld, int shipExpGained, int salvageGained, float clearTimeSeconds, bool didFindCrystal)
		{
			this.wasSuccessful = wasSuccessful;
			this.levelId = levelId;
			this.playerLevel = playerLevel;
			this.playerExpOld = playerExpOld;
			this.playerExpGained = playerExpGained;
			this.shipLevel = shipLevel;
			this.shipExpOld = shipExpOld;
			this.shipExpGained = shipExpGained;
			this.salvageGained = salvageGained;
			this.clearTimeSeconds = clearTimeSeconds;
			this.didFindCrystal = didFindCrystal;
		}
	}
}
