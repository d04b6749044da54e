/*
 * Reads the whole game data JSON from Resources once, during StartService, and spreads its tables
 * out: ship, upgrade and consumable templates into those types' static Templates dictionaries, the
 * other tables into this service's fields, and the stat tables into the EntityStatManager
 * singleton. Every lookup afterwards reads only those stores, so before StartService runs they
 * answer null, 0 or empty. The cost helpers turn time left into coin by rounding up to whole ticks
 * read from the config section. Player and ship level lookups clamp the level into their table;
 * droid level lookups answer 0 outside theirs.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using WyrmTale;

namespace Shell
{
	/// <summary>
	/// Loads the game data (Resources "GameData", a JSON table per PlayerDataConstants template
	/// name) at start and serves the templates, experience tables and game config from it.
	/// </summary>
	public class GameDataService : BaseService, IGameDataService
	{
		/// <summary>
		/// Resources.Load takes this path without a file extension.
		/// </summary>
		public const string kResourcePath = "GameData";

		/// <summary>
		/// Holds only the ConfigData section inside GameConfig; GetConfigInt reads from it.
		/// </summary>
		protected JSON _config = new JSON();
		protected Dictionary<string, QuestTemplate> _quests = new Dictionary<string, QuestTemplate>();
		protected Dictionary<string, ShipLevelRewardTemplate> _shipLevelRewards = new Dictionary<string, ShipLevelRewardTemplate>();
		protected PlayerLevelExpTemplate[] _playerLevelExp = new PlayerLevelExpTemplate[0];
		protected ShipLevelExpTemplate[] _shipLevelExp = new ShipLevelExpTemplate[0];
		protected List<LevelData> _levels = new List<LevelData>();
		protected Dictionary<string, DroidTemplate> _droids = new Dictionary<string, DroidTemplate>();
		protected Dictionary<string, CrystalTemplate> _crystals = new Dictionary<string, CrystalTemplate>();
		protected Dictionary<string, LevelPack> _expertPacks = new Dictionary<string, LevelPack>();
		/// <summary>
		/// One experience array per rarity; index 0 is level 1.
		/// </summary>
		protected Dictionary<DroidRarity, long[]> _droidLevelExp = new Dictionary<DroidRarity, long[]>();
		protected Dictionary<DroidClass, DroidClassData> _droidClasses = new Dictionary<DroidClass, DroidClassData>();
		protected Dictionary<string, UnitTemplate> _units = new Dictionary<string, UnitTemplate>();
		protected List<RankRewardData> _rankRewards = new List<RankRewardData>();

		/// <summary>
		/// A missing asset only logs an error; the service still reports full progress, leaving
		/// every table empty.
		/// </summary>
		public override IEnumerator StartService()
		{
			var asset = Resources.Load<TextAsset>(kResourcePath);
			if (asset == null)
			{
				Debug.LogErrorFormat("[GameDataService] Missing game data '{0}'", kResourcePath);
			}
			else
			{
				Load(new JSON(asset.text));
			}
			// Progress reaches 1 no earlier than the frame after loading.
			yield return null;
			serviceStartProgress = 1f;
		}

		/// <summary>
		/// Each keyed table is a JSON object whose field names are template ids; a missing table
		/// falls back to an empty JSON and adds nothing. Entries are written by key, so loading
		/// again replaces same-named templates and keeps the rest.
		/// </summary>
		protected void Load(JSON data)
		{
			var ships = data.ToJSON(PlayerDataConstants.ShipTemplates, new JSON());
			foreach (var key in ships.fields.Keys)
			{
				// Unlike the other keyed tables, the key is not written into the ship template's
				// Id here.
				ShipTemplate.Templates[key] = (ShipTemplate)ships.ToJSON(key);
			}
			var upgrades = data.ToJSON(PlayerDataConstants.UpgradeTemplates, new JSON());
			foreach (var key in upgrades.fields.Keys)
			{
				var upgrade = (UpgradeTemplate)upgrades.ToJSON(key);
				upgrade.Id = key;
				UpgradeTemplate.Templates[key] = upgrade;
			}
			var consumables = data.ToJSON(PlayerDataConstants.ConsumableTemplates, new JSON());
			foreach (var key in consumables.fields.Keys)
			{
				var consumable = (ConsumableTemplate)consumables.ToJSON(key);
				// The ConsumableTemplate cast reads no id, so the table key is written in as Id.
				consumable.Id = key;
				ConsumableTemplate.Templates[key] = consumable;
			}
			var droids = data.ToJSON(PlayerDataConstants.DroidTemplates, new JSON());
			foreach (var key in droids.fields.Keys)
			{
				var droid = (DroidTemplate)droids.ToJSON(key);
				// The DroidTemplate cast reads no id, so the key becomes Id; GetDroidTemplate
				// looks droids up by this key.
				droid.Id = key;
				_droids[key] = droid;
			}
			var crystals = data.ToJSON(PlayerDataConstants.CrsystalData, new JSON());
			foreach (var key in crystals.fields.Keys)
			{
				var crystal = (CrystalTemplate)crystals.ToJSON(key);
				crystal.Id = key;
				// The CrystalTemplate cast reads no id either, so the key becomes Id.
				_crystals[key] = crystal;
			}
			var expertPacks = data.ToJSON(PlayerDataConstants.ExpertEpisodeData, new JSON());
			foreach (var key in expertPacks.fields.Keys)
			{
				var pack = (LevelPack)expertPacks.ToJSON(key);
				pack.id = key;
				_expertPacks[key] = pack;
			}
			var droidLevelExp = data.ToJSON(PlayerDataConstants.DroidLevelExp, new JSON());
			foreach (var key in droidLevelExp.fields.Keys)
			{
				// Keys are rarity names matched ignoring case; a name that is no DroidRarity makes
				// Enum.Parse throw and stops the rest of the load.
				_droidLevelExp[(DroidRarity)System.Enum.Parse(typeof(DroidRarity), key, true)] = droidLevelExp.ToArray<long>(key);
			}
			var droidClasses = data.ToJSON(PlayerDataConstants.DroidClass, new JSON());
			foreach (var key in droidClasses.fields.Keys)
			{
				var classData = (DroidClassData)droidClasses.ToJSON(key);
				// The DroidClassData cast leaves Class unset, so it comes from the key, again
				// ignoring case; an unknown class name throws.
				classData.Class = (DroidClass)System.Enum.Parse(typeof(DroidClass), key, true);
				_droidClasses[classData.Class] = classData;
			}
			var units = data.ToJSON(PlayerDataConstants.UnitTemplates, new JSON());
			foreach (var key in units.fields.Keys)
			{
				_units[key] = (UnitTemplate)units.ToJSON(key);
			}
			// A flat array of both leaderboards' tiers; GetRankRewards filters and sorts it per
			// call.
			_rankRewards = new List<RankRewardData>(System.Array.ConvertAll(data.ToArray<JSON>("RankRewards"), json => (RankRewardData)json));
			var quests = data.ToJSON(PlayerDataConstants.QuestData, new JSON());
			foreach (var key in quests.fields.Keys)
			{
				var quest = (QuestTemplate)quests.ToJSON(key);
				quest.Id = key;
				_quests[key] = quest;
			}
			foreach (var rewards in data.ToArray<JSON>(PlayerDataConstants.ShipLevelRewards))
			{
				var template = (ShipLevelRewardTemplate)rewards;
				// Keyed by the lower-cased stat key so GetShipLevelRewardTemplate matches any
				// casing; a later entry with the same key replaces the earlier one.
				_shipLevelRewards[template.EntityStatKey.ToLower()] = template;
			}
			// These arrays keep game data order; index i is read as level i+1 by the level
			// lookups.
			_playerLevelExp = System.Array.ConvertAll(data.ToArray<JSON>(PlayerDataConstants.PlayerLevelExp), json => (PlayerLevelExpTemplate)json);
			_shipLevelExp = System.Array.ConvertAll(data.ToArray<JSON>(PlayerDataConstants.ShipLevelExp), json => (ShipLevelExpTemplate)json);
			_levels = new List<LevelData>(System.Array.ConvertAll(data.ToArray<JSON>(PlayerDataConstants.LevelData), json => (LevelData)json));
			// Only GameConfig.ConfigData is kept; other GameConfig fields are dropped.
			_config = data.ToJSON(PlayerDataConstants.GameConfig, new JSON()).ToJSON(PlayerDataConstants.ConfigData, new JSON());
			// Stat tables go straight to EntityStatManager and are not kept in this service.
			Singleton<EntityStatManager>.Instance.LoadStatTables(data.ToJSON(PlayerDataConstants.EntityStatTables, new JSON()));
		}

		/// <summary>
		/// Crash coin to finish an appraisal now: "crystalUnlockCostPerTick" for every started
		/// "crystalUnlockTick" seconds still to go.
		/// </summary>
		public int GetCrystalUnlockCost(CrystalData crystalData)
		{
			// No crystal (a panel with no slot selected) costs nothing.
			if (crystalData == null)
			{
				// No crystal (a panel with no slot selected) costs nothing.
				return 0;
			}
			// The tick is floored at 1 so a missing or zero config value cannot divide by zero.
			long tick = System.Math.Max(1, GetConfigInt(PlayerDataConstants.CrystalUnlockTick));
			// Ceiling division on whole ticks: with tick 60 and cost 5, 61 s left gives (61+59)/60
			// = 2 ticks, 10 coin; a finished crystal has 0 s left and costs 0.
			return (int)((crystalData.remainingSeconds + tick - 1) / tick) * GetConfigInt(PlayerDataConstants.CrystalUnlockCostPerTick);
		}

		/// <summary>
		/// Experience at which a droid of the rarity reaches level (1-based, from "DroidLevelExp");
		/// 0 past the last level.
		/// </summary>
		public long GetExpForDroidLevel(DroidRarity rarity, long level)
		{
			long[] table;
			// An unknown rarity, a level below 1 or a level past the table all give 0; a 5-entry
			// table answers levels 1 to 5 and 0 for level 6.
			if (!_droidLevelExp.TryGetValue(rarity, out table) || level < 1 || level > table.Length)
			{
				return 0;
			}
			return table[level - 1];
		}

		/// <summary>
		/// How far the droid is from its level's experience to the next one, 0 to 1; 1 at the last
		/// level.
		/// </summary>
		public float GetDroidLevelProgress(DroidData droidData)
		{
			DroidRarity rarity = droidData.GetTemplate().Rarity;
			long start = GetExpForDroidLevel(rarity, droidData.Level);
			long next = GetExpForDroidLevel(rarity, droidData.Level + 1);
			// next <= start catches the last level, where next is 0. Example: start 100, next 300,
			// Xp 250 gives 150/200 = 0.75; Xp below start clamps to 0.
			return next <= start ? 1f : UnityEngine.Mathf.Clamp01((float)(droidData.Xp - start) / (next - start));
		}

		public DroidClassData GetDroidClassData(DroidClass droidClass)
		{
			DroidClassData classData;
			// Null for a class with no table entry.
			_droidClasses.TryGetValue(droidClass, out classData);
			return classData;
		}

		public UnitTemplate GetUnitTemplate(string templateId)
		{
			UnitTemplate template;
			// Null for an unknown unit id.
			_units.TryGetValue(templateId, out template);
			return template;
		}

		/// <summary>
		/// Crash coin to finish a droid's repair now: "droidRepairCostPerTick" for every started
		/// "droidRepairTick" seconds still to go.
		/// </summary>
		public int GetDroidRepairCost(System.TimeSpan remaining)
		{
			// Tick floored at 1, as in the crystal cost, so a missing config value cannot divide
			// by zero.
			long tick = System.Math.Max(1, GetConfigInt("droidRepairTick"));
			// Partial seconds round up and negative times count as 0, so 0.2 s left still costs
			// one whole tick.
			long seconds = System.Math.Max(0L, (long)System.Math.Ceiling(remaining.TotalSeconds));
			// Example: tick 300, cost 2, 301 s left gives (301+299)/300 = 2 ticks, 4 coin.
			return (int)((seconds + tick - 1) / tick) * GetConfigInt("droidRepairCostPerTick");
		}

		/// <summary>
		/// The reward tiers of the offensive or the defensive leaderboard, by their minimum points.
		/// </summary>
		public List<RankRewardData> GetRankRewards(bool defensive)
		{
			// FindAll returns a new list, so sorting it leaves _rankRewards in game data order;
			// List.Sort is not stable, so tiers with equal minPoints may come back in any order.
			var rewards = _rankRewards.FindAll(reward => reward.isDefensive == defensive);
			rewards.Sort((a, b) => a.minPoints.CompareTo(b.minPoints));
			return rewards;
		}

		public IEnumerable<LevelPack> GetExpertEpisodePacks()
		{
			// The dictionary's live value collection; its order is the dictionary's, not game data
			// order.
			return _expertPacks.Values;
		}

		/// <summary>
		/// A GameConfig value; 0 when it is not set.
		/// </summary>
		public int GetConfigInt(string key)
		{
			// A missing key gives 0, and so does every key before loading, since _config starts as
			// an empty JSON.
			return _config.ToInt(key, 0);
		}

		public QuestTemplate GetQuestTemplate(string questId)
		{
			QuestTemplate template;
			_quests.TryGetValue(questId, out template);
			return template;
		}

		public ShipLevelRewardTemplate GetShipLevelRewardTemplate(string entityStatKey)
		{
			ShipLevelRewardTemplate template;
			// Lower-casing matches how Load stored the keys.
			_shipLevelRewards.TryGetValue(entityStatKey.ToLower(), out template);
			return template;
		}

		/// <summary>
		/// Experience needed to reach level (1-based); the last entry for levels past the table.
		/// </summary>
		public long GetExpForPlayerLevel(long level)
		{
			// The level is clamped into 1..Length: with 10 entries, level 0 reads entry 0 and
			// level 25 reads entry 9, level 10's value; an empty table gives 0.
			return _playerLevelExp.Length == 0 ? 0 : _playerLevelExp[(int)System.Math.Min(System.Math.Max(level, 1), _playerLevelExp.Length) - 1].LevelExp;
		}

		public long GetExpForShipLevel(long level)
		{
			// Same clamping as the player table, over the ship table.
			return _shipLevelExp.Length == 0 ? 0 : _shipLevelExp[(int)System.Math.Min(System.Math.Max(level, 1), _shipLevelExp.Length) - 1].LevelExp;
		}

		/// <summary>
		/// Every level in game data order.
		/// </summary>
		public List<LevelData> GetLevels()
		{
			// The stored list itself, so a caller's changes to it show up in later calls.
			return _levels;
		}

		/// <summary>
		/// GameConfig "maxShipLevel".
		/// </summary>
		public long GetMaxShipLevel()
		{
			// 0 when the config lacks the key, through GetConfigInt.
			return GetConfigInt(PlayerDataConstants.MaxShipLevel);
		}

		/// <summary>
		/// The bonuses of reaching level, from the player level table (the last entry past it).
		/// </summary>
		public PlayerLevelExpTemplate GetPlayerLevelRewards(long level)
		{
			// An empty table yields a fresh default template rather than null; otherwise the same
			// clamping as GetExpForPlayerLevel.
			return _playerLevelExp.Length == 0 ? new PlayerLevelExpTemplate() : _playerLevelExp[(int)System.Math.Min(System.Math.Max(level, 1), _playerLevelExp.Length) - 1];
		}

		public IDictionary<string, UpgradeTemplate> GetUpgradeTemplates()
		{
			// The static dictionary owned by UpgradeTemplate, filled by Load.
			return UpgradeTemplate.Templates;
		}

		public bool HasUpgradeTemplate(string templateId)
		{
			// Null is answered false first, because dictionary lookups reject null keys.
			return templateId != null && UpgradeTemplate.Templates.ContainsKey(templateId);
		}

		public UpgradeTemplate GetUpgradeTemplate(string templateId)
		{
			// Null for a null or unknown id.
			return HasUpgradeTemplate(templateId) ? UpgradeTemplate.Templates[templateId] : null;
		}

		public bool HasShipTemplate(string templateId)
		{
			return templateId != null && ShipTemplate.Templates.ContainsKey(templateId);
		}

		public ShipTemplate GetShipTemplate(string templateId)
		{
			// Null for a null or unknown id.
			return HasShipTemplate(templateId) ? ShipTemplate.Templates[templateId] : null;
		}

		public bool HasConsumableTemplate(string templateId)
		{
			return templateId != null && ConsumableTemplate.Templates.ContainsKey(templateId);
		}

		public ConsumableTemplate GetConsumableTemplate(string templateId)
		{
			// Null for a null or unknown id.
			return HasConsumableTemplate(templateId) ? ConsumableTemplate.Templates[templateId] : null;
		}

		public bool HasDroidTemplate(string templateId)
		{
			return templateId != null && _droids.ContainsKey(templateId);
		}

		public DroidTemplate GetDroidTemplate(string templateId)
		{
			// Null for a null or unknown id.
			return HasDroidTemplate(templateId) ? _droids[templateId] : null;
		}

		public bool HasCrystalTemplate(string templateId)
		{
			return templateId != null && _crystals.ContainsKey(templateId);
		}

		public CrystalTemplate GetCrystalTemplate(string templateId)
		{
			// Null for a null or unknown id.
			return HasCrystalTemplate(templateId) ? _crystals[templateId] : null;
		}

		/// <summary>
		/// Null for an unknown pack.
		/// </summary>
		public LevelPack GetExpertEpisodePack(string levelPackId)
		{
			LevelPack pack;
			// A null id becomes an empty key so TryGetValue does not throw on null.
			_expertPacks.TryGetValue(levelPackId ?? string.Empty, out pack);
			return pack;
		}
	}
}
