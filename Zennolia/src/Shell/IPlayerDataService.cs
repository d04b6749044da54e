/*
 * Declares the contract for the player-data service and the shared enums its callers pass around.
 * IPlayerDataService is an IService, so it is started the same way as the other services. After
 * that it offers accessors over player data, setters that take optional success and error
 * callbacks, and events that report changes. Failed requests report through ResponseStatus values,
 * and PlayerChange values describe what changed. PlayerChangeMask gives one bit to each kind of
 * player field, so a single change can name several kinds at once.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using WyrmTale;

namespace Shell
{
	/// <summary>
	/// MakeCall names the nested type PlayerDataService.NetworkCall, so this interface depends on
	/// that concrete class.
	/// </summary>
	public interface IPlayerDataService : IService
	{
		/// <summary>
		/// Each subscriber must remove its handler before it goes away, because the event's
		/// delegate keeps a reference to it.
		/// </summary>
		event Action<PlayerChange> OnPlayerDataDidChange;
		event Action<string> OnBadgeNotificationReceived;
		/// <summary>
		/// Carries no arguments, so listeners must call IsAffordable again for each item they show.
		/// </summary>
		event Action onAffordableDidChange;
		
		PlayerData playerData { get; }
		PlayerData GetPlayerData();
		long GetAchievementStat(string statKey);
		void SetAchievementStat(string statKey, long value);
		/// <summary>
		/// This is a settable delegate rather than an event, so assigning it with = replaces any
		/// earlier handler; use += to add one instead.
		/// </summary>
		Action<string> onFlagDidChange { get; set; }
		/// <summary>
		/// The preference getters take a defaultValue that is 0, 0 and an empty string for float,
		/// int and string. Keys are PreferenceKey enum values rather than free strings.
		/// </summary>
		float GetPreferenceFloat (PlayerDataConstants.Settings.PreferenceKey preferenceKey, float defaultValue = 0);
		void SetPreferenceFloat (PlayerDataConstants.Settings.PreferenceKey preferenceKey, float value);
		int GetPreferenceInt(PlayerDataConstants.Settings.PreferenceKey preferenceKey, int defaultValue = 0);
		void SetPreferenceInt(PlayerDataConstants.Settings.PreferenceKey preferenceKey, int value);
		string GetPreferenceString (PlayerDataConstants.Settings.PreferenceKey preferenceKey, string defaultValue = "");
		void SetPreferenceString (PlayerDataConstants.Settings.PreferenceKey preferenceKey, string value);
		/// <summary>
		/// Flags are keyed by free strings, unlike preferences, so two spellings of a name are two
		/// different keys.
		/// </summary>
		bool GetFlag(string flagName);
		/// <summary>
		/// storeServer defaults to true, so a two-argument call gets that behaviour; a caller that
		/// must not trigger it passes false.
		/// </summary>
		void SetFlag(string flagName, bool value, bool storeServer = true);
		/// <summary>
		/// Takes a WyrmTale JSON response and returns nothing, while UpdatePlayerData takes the
		/// same type and returns a PlayerChange.
		/// </summary>
		void HandlePlayerUpdated( JSON responseJson );	
		long GetFriendCode();
		void CheckNintendoPurchase (Action<bool> callback);
		/// <summary>
		/// The success and error callbacks default to null, so a caller may leave out either or
		/// both.
		/// </summary>
		void SetActiveShip(long shipId, Action<PlayerChange> success = null, Action<ResponseStatus> error = null);
		ShipLoadout GetLoadout();
		void SetLoadout (ShipLoadout loadout, Action<PlayerChange> success = null, Action<ResponseStatus> error = null);
		ShipData GetShip(long shipId);
		ShipData GetActiveShip();
		int GetShipMaxHealth(ShipData shipData = null);
		DroidData GetDroid (long droidId);
		IDictionary<long, DroidData> GetDroids();
		/// <summary>
		/// This overload looks droids up from an array of ids.
		/// </summary>
		IDictionary<long, DroidData> GetDroids(long[] droidIds);
		UpgradeData GetUpgrade(long upgradeId);
		UpgradeData GetUpgradeByTemplateId(string templateId);
		IDictionary<long, UpgradeData> GetUpgrades();
		/// <summary>
		/// Keyed by UpgradeType, so it holds at most one upgrade id per type, for example one for
		/// FighterLaserCannon and one for BodyArmor.
		/// </summary>
		IDictionary<long, UpgradeData> GetUpgrades(IDictionary<UpgradeType, long> upgradeIds);
		DroidSquad GetDroidSquad(int slot = 0);
		void SetDroidSquad(DroidSquad droidSquad, Action<PlayerChange> success = null, Action<ResponseStatus> error = null);
		long GetTotalCrashCoin();
		long GetTotalSalvage();
		bool HasDroidSlotMax();
		bool HasAvailableDroidSlot();
		void BuyDroidSlot();
		void UnassignCrewDroidFromAll(long droidId);
		/// <summary>
		/// cbOnDroidLevelUp is optional and receives an array of DroidLevelDiff values.
		/// </summary>
		void FuseDroids(long fusorId, long[] fuseeIds, Action<DroidLevelDiff[]> cbOnDroidLevelUp = null);
		void SetLabDroid(long droidId);
		void RemoveLabDroid();
		DroidData GetLabDroidData();
		int GetCrystalCount();
		void AppraiseCrystal(int slotIndex);
		/// <summary>
		/// fail is optional here, but ClaimDogfightCrystal's fail has no default and must be
		/// passed.
		/// </summary>
		void ClaimCrystal(int slotIndex, long crashCoin, Action<ResponseStatus> fail = null);
		void ClaimDogfightCrystal(Action<ResponseStatus> fail);
		DogfightCrystalData GetDogfightCrystal();
		/// <summary>
		/// The success callback receives a bool as well as the PlayerChange; RestoreLivesRequest
		/// has the same callback shapes.
		/// </summary>
		void RepairShipRequest(long shipId, bool fullRepair, Action<bool, PlayerChange> success, Action<ResponseStatus> fail);
		void RestoreLivesRequest(bool fullRestore, Action<bool, PlayerChange> onSuccess, Action<ResponseStatus> onFail);
		PublicProfile GetDogfightMatch(int index);
		void GiftRequest(GiftType giftType, string rewardId, Action<PlayerChange> successCallback, Action<ResponseStatus> errorCallback);
		/// <summary>
		/// Returns an IEnumerator, so a caller has to step it through, for example as a Unity
		/// coroutine.
		/// </summary>
		IEnumerator DisplayGiftRewards (PlayerChange playerChange);
		
		List<EntityStatModifier> GetShipStatModifiers(ShipData shipData);
		ConsumableData GetConsumable(long consumableId);
		/// <summary>
		/// These two overloads accept the same ids, one as a List and one as an array.
		/// </summary>
		List<EntityStatModifier> GetConsumableModifiers( List<long> consumableIds );
		List<EntityStatModifier> GetConsumableModifiers( long[] consumableIds );
		/// <summary>
		/// payRefresh defaults to false, and the result arrives through callback rather than as a
		/// return value.
		/// </summary>
		void GetDogfightData(Action<DogfightMatchData> callback, bool payRefresh = false);
		DogfightMatchData GetDogfightMatchData();
		PlayerChange UpdatePlayerData(JSON val);
		int GetInventoryCount( IPurchasable purchasableItem );
		bool IsAffordable (IPurchasable purchasableItem);
		MissionState GetMissionState(LevelData levelData);
		MissionState GetMissionState(string missionId);
		LevelData GetLastCompletedMission();
		LevelData GetHighestUnlockedMission();
		/// <summary>
		/// PreApprove builds a PlayerChange from a cost and one or many rewards. VerifyPreApproval
		/// then takes such a change together with a JSON response and returns a bool.
		/// </summary>
		PlayerChange PreApprove(InventoryItemTemplate cost, InventoryItemTemplate [] rewards);
		PlayerChange PreApprove(InventoryItemTemplate cost, InventoryItemTemplate rewards);
		bool VerifyPreApproval( PlayerChange approvedChange, JSON response );
		void TrySkipTutorial(Action<bool> callback);

		int GetCompleteMissionCount();
		ExpertSectorProgress GetExpertSectorProgress(string levelPack, string sector);
		/// <summary>
		/// Returns two values through out parameters, one for fighters and one for mechs.
		/// </summary>
		void GetHighestShipLevels(out long highestFighterLevel, out long highestMechLevel);
		/// <summary>
		/// Takes a concrete Dictionary rather than the IDictionary that GetDroids returns, so that
		/// result must be copied or cast before it can be passed here.
		/// </summary>
		long GetHighestDroidLevel(Dictionary<long, DroidData> droidsList);

		void GetNewQuest();
		void SetQuestStat(string questId, int sector, string statKey, long value);
		void ClaimQuest();
		void DeleteActiveQuest();

		float GetCurrentShipHealth();
		/// <summary>
		/// showLoading defaults to true.
		/// </summary>
		IEnumerator MakeCall(PlayerDataService.NetworkCall networkCall, bool showLoading = true);
	}

	/// <summary>
	/// Values are implicit from 0 to 2, so an unset field reads as Undamaged.
	/// </summary>
	public enum RepairStatus
	{
		Undamaged,
		Damaged,
		Repairing
	}

	/// <summary>
	/// Response status.
	/// </summary>
	public enum ResponseStatus
	{
		/// <summary>
		/// Members take implicit values from 0 in declaration order, so inserting one shifts every
		/// later number. Successful is 0 and is the default of an unset field.
		/// </summary>
		Successful,
		Failed,
		Error,
		EntityNotFound,
		NotEnoughResources,
		Associated,
		Disassociated,
		NotAssociated,
		HasAssociation,
		BannedAccount,
		AccountOnOtherDevice,
		InvalidShop,
		InvalidBundleId,
		InvalidSequence,
		InvalidDroids,
		InvalidMission,
		NotInMission,
		OnlyInMissions,
		OnlyOutOfMissions,
		AlreadyFullHealth,
		UnknownNetworkError,
		InvalidPreApprovalError,
		NotReady,
		Locked,
		InvalidData,
		InvalidSwitchToken,
		InvalidName,
		InvalidNameCharacter,
		InvalidNameLength,
		PlayerNotFound,
		NotEnoughSpace,
		CannotInvite,
		AlreadyFriends,
		AlreadyInvited,
		InvalidFriendCode,
		Unknown,
		InvalidShip,
		InvalidShipType,
		ShipHealthAtZero,
		DamagedPrimaryDroid,
		InvalidMatch,
		MatchListExpired,
		MatchAlreadyPlayed,
		NoDefensiveShip,
		OpponentNotFound,
		MatchesNotExpired,
		FailedToGetMatches,
		NotEnoughMatchesFound,
		NoActiveExpertMission,
		RepairNotNeeded,
		NotEnoughSalvage,
		NotEnoughCrashCoins,
		AlreadyClaimed,
		AlreadyAppraising,
		InvalidCrashCoin,
		InvalidCrystal,
		InvalidUpgrade,
		InvalidShipTier,
		IncompatibleUpgrade,
		InvalidLoadout,
		AlreadyGivenToPlayer,
		GiftsNotFound,
		ItemDataNotFound,
		RequirementsNotCompleted,
		InvalidDroidSquad,
		InvalidDroidIdFound,
		ContainsLabDroid,
		InvalidGameData,
		InvalidShopBuyRequest,
		NoUpgradesOwned,
		NotFusable,
		InvalidId,
		AlreadyConsumed,
		InvalidReceipt,
		InvalidBundle,
		VerificationServerError,
		NoPurchaseMade,
		NintendoEshopUnavailable,
		/// <summary>
		/// This is an alias: Success and Successful are both 0 and compare equal, and ToString on
		/// that value may return either name.
		/// </summary>
		Success = Successful,
	}

	/// <summary>
	/// Describes an item a shop can list: its identity, display text and icon, category and sort
	/// order, and its cost as an InventoryItemTemplate.
	/// </summary>
	public interface IPurchasable
	{
		string Id { get; }
		string Name { get; }
		string Description { get; }
		UnityEngine.Sprite Icon { get; }
		ShopBundle.CategoryType Category { get; }
		int Order { get; }
		InventoryItemTemplate Cost { get; }
	}
	
	/// <summary>
	/// Each member is a single bit, so kinds combine with | and are tested with &amp;. For example,
	/// Salvage | CrashCoin is 3, and (mask &amp; Ships) != 0 tests whether ships changed.
	/// </summary>
	[Flags]
	public enum PlayerChangeMask
	{
		None = 0,
		Salvage = 1,
		CrashCoin = 2,
		DroidPart = 4,
		Ships = 8,
		Consumables = 16,
		Droids = 32,
		Crystals = 64,
		Upgrades = 128,
		Xp = 256,
		Level = 512,
		Tier = 1024,
		Friends = 2048,
		Name = 4096,
		OffensiveLoadout = 8192,
		OffensiveShipId = 16384,
		MaxAppraisalSlots = 32768,
		DailyRandomReward = 65536,
		DogfightCrystal = 131072,
		LabDroid = 262144,
		MissionStates = 524288,
		TotalDaysLoggedIn = 1048576,
		DroidSquads = 2097152,
		MaxConsecutiveDaysLoggedIn = 4194304,
		DogfightRewardCumulative = 8388608,
		DogfightMatchmakingInfo = 16777216,
		Achievements = 33554432,
		Lives = 67108864,
		ExpertSectorProgress = 134217728,
		Quests = 268435456,
		ActiveQuest = 536870912,
		/// <summary>
		/// ~0 sets all 32 bits, so All equals -1 and also covers the bits above ActiveQuest that no
		/// member names.
		/// </summary>
		All = ~0
	}
}
