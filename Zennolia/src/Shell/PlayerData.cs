/*
 * Holds a player's profile, progress and ship and droid setup, routing currency and collection
 * properties through one private InventoryData. Lookup helpers wrap TryGetValue and return null
 * for unknown ids. The loadout helpers start from OffensiveShip, which is the entry for
 * OffensiveShipId in Ships, and from that ship's OffensiveLoadout. Slot queries return -1 for "not
 * found" and treat a droid id of 0 as an empty slot. The JSON conversion writes only experience,
 * token and the salvage counts.
 */
using System.Collections.Generic;
using UnityEngine;
using WyrmTale;

namespace Shell {
    public class PlayerData {
        public const int AppraisalSlotNum = 4;

        /// <summary>
        /// Backing store for currencies and owned items. The currency getters report 0 when it is
        /// null, while the collection properties read it directly.
        /// </summary>
        private InventoryData _inventoryData;

        /// <summary>
        /// Starts with an empty inventory so the delegating properties have something to read;
        /// PlayerChange uses this form for an empty delta.
        /// </summary>
        public PlayerData() {
            _inventoryData = new InventoryData();
        }

        /// <summary>
        /// Sets only Xp and Token and leaves the inventory unassigned, so the currency getters read
        /// 0.
        /// </summary>
        public PlayerData(PlatformData platformData, string token, int xp) {
            Xp = xp;
            Token = token;
        }

        public string Name { get; set; }
        public long Xp { get; set; }
        public long Level { get; set; }
        public long Tier { get; set; }

        public int Lives { get; set; }
        public long TotalDaysLoggedIn { get; set; }
        public long MaxConsecutiveDaysLoggedIn { get; set; }

        public long OffensiveShipId { get; set; }

        /// <summary>
        /// Indexes Ships directly, so OffensiveShipId must be a key there; otherwise the getter
        /// throws KeyNotFoundException. Every loadout helper below without a ShipLoadout argument
        /// depends on this getter.
        /// </summary>
        public ShipData OffensiveShip {
            get { return Ships[OffensiveShipId]; }
        }

        public DroidSquad[] DroidSquads;
        /// <summary>
        /// The first squad counts as active, so DroidSquads must be set and non-empty before this
        /// or HasSquadDroidId is read.
        /// </summary>
        public DroidSquad ActiveDroidSquad {
            get { return DroidSquads[0]; }
        }

        public Dictionary<string, MissionState> _missionStates;

        /// <summary>
        /// Creates the dictionary on first read and stores it back in _missionStates, so this
        /// property never returns null even when the field was never assigned.
        /// </summary>
        public Dictionary<string, MissionState> missionStates {
            get { return _missionStates = _missionStates != null ? _missionStates : new Dictionary<string, MissionState>(); }
        }

        public PlayerDataSettings Settings { get; set; }
        public QuestData[] Quests { get; set; }
        public QuestData ActiveQuest { get; set; }
        public HashSet<string> BadgeNotifications { get; set; }

        public DogfightMatchData DogfightMatches { get; set; }
        public DogfightRewardCumulativeData DogfightRewardCumulative { get; set; }
        public DogfightMatchmakingInfoData DogfightMatchmakingInfo { get; set; }
        public Dictionary<string, long> AchievementStats = new Dictionary<string, long>();
        public Dictionary<string, bool> AchievementsClaimed = new Dictionary<string, bool>();
        public DailyRandomReward DailyRandomReward { get; set; }
        public Dictionary<string, List<ExpertSectorProgress>> ExpertMissionProgress = new Dictionary<string, List<ExpertSectorProgress>>();
		

        /// <summary>
        /// Formats thirty-four values. It reads OffensiveShip and ActiveDroidSquad, so it has the
        /// same preconditions as those getters.
        /// </summary>
        public override string ToString() {
            return string.Format(
                "[PlayerData: Name={0}, Xp={1}, Level={2}, Tier={3}, TotalDaysLoggedIn={4}, OffensiveShipId={5}, OffensiveShip={6}, ActiveDroidSquad={7}, missionStates={8}, Settings={9}, DogfightMatches={10}, DailyRandomReward={11}, " +
                " PaidSalvage={12}, FreeSalvage={13},PaidCrashCoin={14}, FreeCrashCoin={15}, TotalCrashCoin={16}, DroidPart={17}, DroidBoxesOwned={18}, Token={19}, FriendCode={20}, MaxAppraisalSlots={21}, Ships={22}, Upgrades={23}, Droids={24}, Blueprints={25}, Consumables={26}, LabDroids={27}, Crystals={28}, DogfightCrystals={29}, JsonSettings={30}, ShipHealCount={31}, DogfightRewardCumulative={32}, DogfightMatchmakingInfo={33}]",
                Name, Xp, Level, Tier, TotalDaysLoggedIn, OffensiveShipId, OffensiveShip, ActiveDroidSquad, missionStates, Settings, DogfightMatches, DailyRandomReward,
                PaidSalvage, FreeSalvage, PaidCrashCoin, FreeCrashCoin, TotalCrashCoin, DroidPart, DroidBoxesOwned, Token, FriendCode, MaxAppraisalSlots, Ships, Upgrades, Droids, Blueprints, Consumables, LabDroids, Crystals, DogfightCrystals, JsonSettings, ShipHealCount, DogfightRewardCumulative, DogfightMatchmakingInfo);
        }

        /// <summary>
        /// Sums both salvage pools; for example, 30 free plus 70 paid gives 100. With no inventory
        /// the result is 0.
        /// </summary>
        public long TotalSalvage {
            get { return _inventoryData == null ? 0 : _inventoryData.FreeSalvage + _inventoryData.PaidSalvage; }
        }

        /// <summary>
        /// Each currency getter reads 0 when there is no inventory, but the setters write straight
        /// through to it.
        /// </summary>
        public long FreeSalvage {
            get { return _inventoryData == null ? 0 : _inventoryData.FreeSalvage; }
            set { _inventoryData.FreeSalvage = value; }
        }

        public long PaidSalvage {
            get { return _inventoryData == null ? 0 : _inventoryData.PaidSalvage; }
            set { _inventoryData.PaidSalvage = value; }
        }

        public long PaidCrashCoin {
            get { return _inventoryData == null ? 0 : _inventoryData.PaidCrashCoin; }
            set { _inventoryData.PaidCrashCoin = value; }
        }

        public long FreeCrashCoin {
            get { return _inventoryData == null ? 0 : _inventoryData.FreeCrashCoin; }
            set { _inventoryData.FreeCrashCoin = value; }
        }

        /// <summary>
        /// Same sum as TotalSalvage, taken over the two crash-coin pools.
        /// </summary>
        public long TotalCrashCoin {
            get { return _inventoryData == null ? 0 : _inventoryData.FreeCrashCoin + _inventoryData.PaidCrashCoin; }
        }
        
        public long DroidPart {
            get { return _inventoryData == null ? 0 : _inventoryData.DroidPart; }
            set { _inventoryData.DroidPart = value; }
        }

        public long DroidBoxesOwned { get; set; }

        public string Token { get; set; }

        public long FriendCode { get; set; }

        public int MaxAppraisalSlots { get; set; }

        /// <summary>
        /// Ships and the other collection properties below return the inventory's properties as
        /// they are. Unlike the currency getters, they need an inventory to be present.
        /// </summary>
        public Dictionary<long, ShipData> Ships {
            get { return _inventoryData.Ships; }
        }

        public Dictionary<long, UpgradeData> Upgrades {
            get { return _inventoryData.Upgrades; }
        }

        public Dictionary<string, UpgradeData> UpgradesByTemplateId {
            get { return _inventoryData.UpgradesByTemplateId; }
        }

        /// <summary>
        /// Reads the inventory directly and returns null when the id is absent; GetUpgrade below
        /// does the same through the Upgrades property.
        /// </summary>
        public virtual UpgradeData FindUpgrade(long upgradeId) {
            UpgradeData upgradeData = null;
            _inventoryData.Upgrades.TryGetValue(upgradeId, out upgradeData);
            return upgradeData;
        }

        public Dictionary<long, DroidData> Droids {
            get { return _inventoryData.Droids; }
        }

        /// <summary>
        /// Same pattern as FindUpgrade, applied to droids.
        /// </summary>
        public virtual DroidData FindDroid(long droidId) {
            DroidData droidData = null;
            _inventoryData.Droids.TryGetValue(droidId, out droidData);
            return droidData;
        }

        public Dictionary<long, BlueprintData> Blueprints { get; private set; }

        public Dictionary<long, ConsumableData> Consumables {
            get { return _inventoryData.Consumables; }
        }

        public IDictionary<long, LabDroidData> LabDroids {
            get { return _inventoryData.LabDroids; }
        }

        public CrystalData[] Crystals {
            get { return _inventoryData.Crystals; }
            set { _inventoryData.Crystals = value; }
        }

        public IDictionary<long, DogfightCrystalData> DogfightCrystals {
            get { return _inventoryData.DogfightCrystals; }
        }

        /// <summary>
        /// A null levelData returns Locked without touching the map. Otherwise the result is
        /// whatever TryGetValue yields for levelData.id.
        /// </summary>
        public MissionState GetMissionState(LevelData levelData) {
            MissionState state = MissionState.Locked;

            if (levelData != null) {
                missionStates.TryGetValue(levelData.id, out state);
            }

            return state;
        }

        /// <summary>
        /// Goes through missionStates, so the map is created on first use. A null levelID makes the
        /// dictionary throw ArgumentNullException.
        /// </summary>
        public MissionState GetMissionStateByLevelID(string levelID) {
            MissionState state = MissionState.Locked;

            missionStates.TryGetValue(levelID, out state);

            return state;
        }

        #region Shared Player Settings
        public JSON JsonSettings { get; set; }
        #endregion

        public int ShipHealCount { get; set; }

        /// <summary>
        /// Serialises only four values: experience as exp, the token as clientToken, and the two
        /// salvage counts. Salvage is read through the properties, so it is written as 0 when there
        /// is no inventory.
        /// </summary>
        public static implicit operator JSON(PlayerData playerData) {
            return new JSON {
                {"exp", playerData.Xp},
                {"clientToken", playerData.Token},
                {"freeSalvage", playerData.FreeSalvage},
                {"paidSalvage", playerData.PaidSalvage}
            };
        }

        /// <summary>
        /// Returns null, the out default, for an unknown id; the next three methods follow the same
        /// pattern over other collections.
        /// </summary>
        public virtual UpgradeData GetUpgrade(long upgradeId) {
            UpgradeData upgradeData;
            Upgrades.TryGetValue(upgradeId, out upgradeData);
            return upgradeData;
        }

        public virtual UpgradeData GetUpgradeByTemplateId(string templateId) {
            UpgradeData upgradeData;
            UpgradesByTemplateId.TryGetValue(templateId, out upgradeData);
            return upgradeData;
        }

        public virtual DroidData GetDroid(long droidId) {
            DroidData droidData;
            Droids.TryGetValue(droidId, out droidData);
            return droidData;
        }

        public virtual ShipData GetShip(long shipId) {
            ShipData shipData;
            Ships.TryGetValue(shipId, out shipData);
            return shipData;
        }

        /// <summary>
        /// Requires OffensiveShip to resolve. Each overload without a ShipLoadout argument reaches
        /// the active loadout through here.
        /// </summary>
        public virtual ShipLoadout GetActiveLoadout() {
            return OffensiveShip.OffensiveLoadout;
        }

        public virtual int IndexOfLoadoutDroidId(long droidId) {
            return IndexOfLoadoutDroidId(GetActiveLoadout(), droidId);
        }

        /// <summary>
        /// Linear scan that returns the first slot holding droidId, or -1. For example, ids {5, 0,
        /// 9} with droidId 9 give 2. Passing 0 finds the first empty slot.
        /// </summary>
        public virtual int IndexOfLoadoutDroidId(ShipLoadout shipLoadout, long droidId) {
            int index = -1;
            for (int i = 0; i < shipLoadout.droidIds.Length; ++i) {
                if (shipLoadout.droidIds[i] == droidId) {
                    index = i;
                    break;
                }
            }
            return index;
        }

        public virtual bool HasLoadoutDroidId(long droidId) {
            return IndexOfLoadoutDroidId(droidId) != -1;
        }

        public virtual bool HasLoadoutDroidId(ShipLoadout shipLoadout, long droidId) {
            return IndexOfLoadoutDroidId(shipLoadout, droidId) != -1;
        }

        /// <summary>
        /// Checks the offensive loadout of every ship except the current offensive one, so a droid
        /// used only by the current ship yields false.
        /// </summary>
        public virtual bool HasOtherLoadoutDroidId(long droidId) {
            foreach (var pair in Ships) {
                var shipId = pair.Key;
                var shipData = pair.Value;
                if ((shipId != OffensiveShip.Id) && (IndexOfLoadoutDroidId(shipData.OffensiveLoadout, droidId) != -1)) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Builds a HashSet from the active squad's ids on each call, so every call costs time
        /// linear in the squad size.
        /// </summary>
        public virtual bool HasSquadDroidId(long droidId) {
            return new HashSet<long>(this.ActiveDroidSquad.droidIds).Contains(droidId);
        }

        /// <summary>
        /// True when the droid sits in the active squad or in another ship's loadout; the offensive
        /// ship's own loadout is not counted.
        /// </summary>
        public virtual bool HasOtherCrewDroidId(long droidId) {
            return HasSquadDroidId(droidId) || HasOtherLoadoutDroidId(droidId);
        }

        public virtual long GetDroidId(int slotIndex) {
            return GetDroidId(GetActiveLoadout(), slotIndex);
        }

        /// <summary>
        /// Looks up the loadout's ship to get its tier's slot count, so shipLoadout.shipId must be
        /// a key in Ships. The clamp test passes only for indexes 0 to count-1. With 3 slots, index
        /// 2 passes and returns the stored id, with negative ids raised to 0, while index 3 clamps
        /// to 2 and returns -1.
        /// </summary>
        public virtual long GetDroidId(ShipLoadout shipLoadout, int slotIndex) {
            long droidId = -1;
            int droidSlotCount = ShipLoadout.GetTierDroidSlotCount(Ships[shipLoadout.shipId].Tier);
            if (slotIndex == Mathf.Clamp(slotIndex, 0, droidSlotCount - 1)) {
                droidId = System.Math.Max(0L, (long)shipLoadout.droidIds[slotIndex]);
            }
            return droidId;
        }

        public virtual int GetFreeDroidSlot() {
            return GetFreeDroidSlot(GetActiveLoadout());
        }

        /// <summary>
        /// Scans the whole droidIds array rather than the tier's slot count. It returns the first
        /// index holding 0, or -1 when every slot is filled.
        /// </summary>
        public virtual int GetFreeDroidSlot(ShipLoadout shipLoadout) {
            for (int i = 0; i < shipLoadout.droidIds.Length; i++) {
                if (shipLoadout.droidIds[i] == 0) {
                    return i;
                }
            }
            return -1;
        }
    }
}
