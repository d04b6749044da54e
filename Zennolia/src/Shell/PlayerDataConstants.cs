/*
 * Holds the string keys used to read and write player, template and configuration JSON, plus enums
 * whose member names double as data keys. Many of these values are also written out as literals in
 * other classes. Examples are the "crashCoin" and "salvage" shop cost types, the "exp", "level",
 * "tier" and "health" fields ShipData reads, and the "flags" and "preferences" keys of
 * PlayerDataSettings. Editing a value here does not update those readers.
 */
namespace Shell
{
	/// <summary>
	/// Only constants and nested types; there is no instance state.
	/// </summary>
	public class PlayerDataConstants
	{
		#region Constants

		// template names
		public const string ResourceTemplates = "ResourceData";
		public const string ShipTemplates = "ShipData";
		public const string DroidTemplates = "DroidData";
		public const string UpgradeTemplates = "UpgradeData";
		public const string ConsumableTemplates = "ConsumableData";
		public const string ShopBundleTemplates = "ShopBundle";
		public const string AssetBundleTemplates = "AssetBundle";
		public const string MissionTemplates = "MissionData";
		public const string LocalizationTemplates = "LocalizationData";
		public const string PlayerLevelExp = "PlayerLevelExp";
		public const string DroidLevelExp = "DroidLevelExp";
		public const string DroidFuseExp = "DroidFuseExp";
		public const string ShipLevelExp = "ShipLevelExp";
		public const string DroidRepairData = "DroidRepairData";
		public const string SquadData = "SquadData";
		public const string CrsystalData = "CrystalData";
		public const string GameTableData = "GameTableData";
		/// <summary>
		/// Constant names do not predict the stored strings. LevelData is lowercase "levels" and
		/// ShipLevelRewards is "ShipEntityStat", so match server data by value.
		/// </summary>
		public const string LevelData = "levels";
		public const string ShipLevelRewards = "ShipEntityStat";
		public const string AchievementData = "AchievementData";
		public const string QuestData = "QuestData";

		// excel data
		public const string StatEntitySchema = "entityStatSchema";
		public const string EntityStatTables = "entityStatTables";
		/// <summary>
		/// Same value as AssetBundleTemplates, so the two keys cannot be told apart by string.
		/// </summary>
		public const string AssetBundleUrl = "AssetBundle";
		public const string UnitTemplates = "UnitData";
		public const string ConversationTemplates = "Conversation";
		public const string EpisodeData = "EpisodeData";
		public const string ExpertEpisodeData = "ExpertEpisodeData";

		// entity keys
		public const string DroidClass = "DroidClass";

		// generic keys
		public const string EntityStat = "entityStat";
		public const string Modifiers = "modifiers";
		public const string LevelMultiplier = "levelMultiplier";

		// game config keys
		public const string GameConfig = "GameConfig";
		public const string ConfigData = "configData";
		public const string PlayerMaxValues = "playerMaxValues";
		public const string PlayerMaxValuesDroids = "droids";
		public const string OffensiveShipId = "offensiveShipId";
		public const string OffensiveLoadout = "offensiveLoadout";
		public const string OffensiveLoadouts = "offensiveLoadouts";
		public const string CurrentOffensiveSlot = "currentOffensiveSlot";
		public const string DroidSquads = "droidSquads";
		public const string DetailedDroidSquad = "detailedDroidSquad";
		public const string DogfightRewardCumulative = "dogfightRewardCumulative";
		public const string DogfightMatchmakingInfo = "dogfightMatchmakingInfo";
		public const string Badges = "badges";
		public const string Achievements = "achievements";
		public const string AchievementStats = "achievementStats";
		public const string AchievementClaimed = "achievementClaimed";
		public const string ExpertMissionProgress = "expertMissionProgress";

		//keys
		public const string Name = "name";
		/// <summary>
		/// Level, Exp, Tier and Health equal the field names ShipData's JSON conversion reads as
		/// literals.
		/// </summary>
		public const string Level = "level";
		public const string Exp = "exp";
		public const string Token = "clientToken";
		public const string Tier = "tier";
		public const string Health = "health";
		public const string Lives = "lives";
		public const string Inventory = "inventory";

		// gameData types
		public const string ResourceItem = "ResourceItem";
		public const string Ship = "Ship";
		public const string Upgrade = "Upgrade";
		public const string Droid = "Droid";
		public const string Consumable = "Consumable";
		public const string LabDroid = "LabDroid";
		/// <summary>
		/// The stored type string is "BlueCrystal", not "Crystal". The dogfight variant adds the
		/// "Dogfight" prefix.
		/// </summary>
		public const string Crystal = "BlueCrystal";
		public const string DogfightCrystal = "DogfightBlueCrystal";

		// player dates
		public const string TotalDaysLoggedIn = "totalDaysLoggedIn";
		/// <summary>
		/// The stored key is "maxTotalDaysLoggedIn". Readers must use this string whatever the
		/// constant is called.
		/// </summary>
		public const string MaxConsecutiveDaysLoggedIn = "maxTotalDaysLoggedIn";

		// droids
		public const string Mirrored = "mirrored";

		// resources
		public const string CrashCoin = "crashCoin";
		/// <summary>
		/// The paid and free variants match the five "gameData" strings ResourceData maps to
		/// ResourceTemplateId. The plain CrashCoin and Salvage values are the cost types used by
		/// the droid-slot, continue and health shop items.
		/// </summary>
		public const string PaidCrashCoin = "paidCrashCoin";
		public const string FreeCrashCoin = "freeCrashCoin";
		public const string Salvage = "salvage";
		public const string PaidSalvage = "paidSalvage";
		public const string FreeSalvage = "freeSalvage";
		public const string DroidPart = "droidPart";

		// shop
		public const string ShipHeal = "shipHeal";
		/// <summary>
		/// Same string as the Id of ContinueMissionItem.
		/// </summary>
		public const string ContinueCost = "continue";
		public const string DogfightRefreshCost = "dogfightRefresh";
		public const string DogfightMatchExpiration = "dogfightMatchExpiration";
		/// <summary>
		/// Several shop keys come in pairs of a tick and a cost per tick: dogfight refresh, droid
		/// repair and crystal unlock.
		/// </summary>
		public const string DogfightRefreshTick = "dogfightRefreshTick";
		public const string DogfightRefreshCostPerTick = "dogfightRefreshCostPerTick";
		public const string DroidRepairTick = "droidRepairTick";
		public const string DroidRepairCostPerTick = "droidRepairCostPerTick";
		public const string CrystalUnlockTick = "crystalUnlockTick";
		public const string CrystalUnlockCostPerTick = "crystalUnlockCostPerTick";
		public const string MaxDroidLevel = "maxDroidLevel";
		public const string MaxShipLevel = "maxShipLevel";
		public const string AnalyticsQueue = "analyticsMinMaxQueue";
		/// <summary>
		/// The droid-slot purchase has a cost key and a separate purchase-size key.
		/// </summary>
		public const string DroidSlotsBuyCost = "droidSlotCost";
		public const string DroidSlotsBuySize = "droidSlotsPurchaseSize";
		public const string DroidLevelDiff = "droidLevelDiff";
		public const string MaxExpertMissionLives = "maxExpertMissionLives";
		public const string ExpertMissionLifeCost = "expertMissionLifeCost";
		public const string ExpertMissionLivesPerDay = "expertMissionLivesPerDay";
		public const string MinExpertMissionPlayerLevel = "minExpertMissionPlayerLevel";

		//consumable
		public const string MaxConsumableQuantity = "maxConsumableQuantity";

		// server config
		public const string DeathReminderThresholdAllLow = "deathReminderThresholdAllLow";
		public const string DeathReminderThresholdAllHigh = "deathReminderThresholdAllHigh";
		public const string DeathReminderThresholdNewest = "deathReminderThresholdNewest";

		// ship level template
		public const string EntityStatKey = "entityStatKey";
		/// <summary>
		/// These keys match what ShipLevelRewardTemplate reads: "entityStatKey", "maxLevel" and
		/// "levelStatsMap".
		/// </summary>
		public const string MaxLevel = "maxLevel";
		public const string LevelStatsMap = "levelStatsMap";
		/// <summary>
		/// The Delta constants hold "...Diff" strings. ShipLevelModifiers reads the same literals
		/// for its delta fields.
		/// </summary>
		public const string MaxHealthDelta = "maxHealthDiff";
		public const string MaxShieldDelta = "maxShieldDiff";
		public const string PrimaryDamageDelta = "primaryDamageDiff";
		public const string SecondaryDamageDelta = "secondaryDamageDiff";

		// episode data
		public const string BypassMissionPrereq = "bypassMissionPrereq";

		// mission states
		public const string MissionStates = "missionStates";

		//social
		public const string PlatformFacebook = "facebook";
		/// <summary>
		/// Both platform values are lowercase identifiers.
		/// </summary>
		public const string PlatformSocial = "social";

		#endregion

		#region Enums

		/// <summary>
		/// Members line up one-to-one with the "gameData" strings in ResourceData's conversion.
		/// PaidCrashCoin is first (value 0), so it is also what an unrecognised string leaves in
		/// place.
		/// </summary>
		public enum ResourceTemplateId
		{
			PaidCrashCoin,
			FreeCrashCoin,
			FreeSalvage,
			PaidSalvage,
			DroidPart,
		}

		#endregion

		/// <summary>
		/// Flags and Preferences equal the literal keys PlayerDataSettings writes and reads in its
		/// JSON conversion.
		/// </summary>
		public abstract class Settings
		{
			public const string Flags = "flags";
			public const string Preferences = "preferences";

			#region Enums

			/// <summary>
			/// Member names, via ToString, are the JSON keys inside preferences. Loading from JSON
			/// keeps only entries whose key exactly equals a member name. Renaming or removing a
			/// member therefore drops values stored under the old name on the next load.
			/// </summary>
			public enum PreferenceKey
			{
				All,
				MusicVolume,
				SfxVolume,
				DisplayQuality,
				ControlsSize,
				LanguageCode,
				PendingTutorial,
				AllStoryMissionDeaths,
				NewestStoryMissionDeaths,
			}

			#endregion
		}
	}
}
