/*
 * Lookups into the game data: templates by id, the level list and expert packs, experience needed
 * per level, costs, and rewards. Most template kinds come as a Has/Get pair, so a caller can check
 * for an id before fetching it.
 */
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
		long GetMaxShipLevel();
		PlayerLevelExpTemplate GetPlayerLevelRewards(long level);
		IDictionary<string, UpgradeTemplate> GetUpgradeTemplates();
		bool HasUpgradeTemplate(string templateId);
		UpgradeTemplate GetUpgradeTemplate(string templateId);
		bool HasShipTemplate(string templateId);
		ShipTemplate GetShipTemplate(string templateId);
		bool HasConsumableTemplate(string templateId);
		ConsumableTemplate GetConsumableTemplate(string templateId);
		bool HasDroidTemplate(string templateId);
		DroidTemplate GetDroidTemplate(string templateId);
		bool HasCrystalTemplate(string templateId);
		CrystalTemplate GetCrystalTemplate(string templateId);
		LevelPack GetExpertEpisodePack(string levelPackId);
		IEnumerable<LevelPack> GetExpertEpisodePacks();
		/// <summary>
		/// Droid experience needs depend on rarity as well as level.
		/// </summary>
		long GetExpForDroidLevel(DroidRarity rarity, long level);
		float GetDroidLevelProgress(DroidData droidData);
		DroidClassData GetDroidClassData(DroidClass droidClass);
		UnitTemplate GetUnitTemplate(string templateId);
		/// <summary>
		/// The repair cost is worked out from the repair time still remaining.
		/// </summary>
		int GetDroidRepairCost(System.TimeSpan remaining);
		/// <summary>
		/// The flag chooses between the defensive and the other rank reward list.
		/// </summary>
		List<RankRewardData> GetRankRewards(bool defensive);
	}
}
