using System.Collections.Generic;

namespace Shell
{
	public interface IGameDataService : IService
	{
		int GetCrystalUnlockCost(CrystalData crystalData);
		int GetConfigInt(string key);
		QuestTemplate GetQuestTemplate(string questId);
		ShipLevelRewardTemplate GetShipLevelRewardTemplate(string entityStatKey);
		long GetExpForPlayerLevel(long level);
		long GetExpForShipLevel(long level);
		List<LevelData> GetLevels();
	}
}
