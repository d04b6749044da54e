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
		public const string kResourcePath = "GameData";

		protected JSON _config = new JSON();
		protected Dictionary<string, QuestTemplate> _quests = new Dictionary<string, QuestTemplate>();
		protected Dictionary<string, ShipLevelRewardTemplate> _shipLevelRewards = new Dictionary<string, ShipLevelRewardTemplate>();
		protected PlayerLevelExpTemplate[] _playerLevelExp = new PlayerLevelExpTemplate[0];
		protected ShipLevelExpTemplate[] _shipLevelExp = new ShipLevelExpTemplate[0];
		protected List<LevelData> _levels = new List<LevelData>();
		protected Dictionary<string, DroidTemplate> _droids = new Dictionary<string, DroidTemplate>();
		protected Dictionary<string, CrystalTemplate> _crystals = new Dictionary<string, CrystalTemplate>();
		protected Dictionary<string, LevelPack> _expertPacks = new Dictionary<string, LevelPack>();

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
			yield return null;
			serviceStartProgress = 1f;
		}

		protected void Load(JSON data)
		{
			var ships = data.ToJSON(PlayerDataConstants.ShipTemplates, new JSON());
			foreach (var key in ships.fields.Keys)
			{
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
				consumable.Id = key;
				ConsumableTemplate.Templates[key] = consumable;
			}
			var droids = data.ToJSON(PlayerDataConstants.DroidTemplates, new JSON());
			foreach (var key in droids.fields.Keys)
			{
				var droid = (DroidTemplate)droids.ToJSON(key);
				droid.Id = key;
				_droids[key] = droid;
			}
			var crystals = data.ToJSON(PlayerDataConstants.CrsystalData, new JSON());
			foreach (var key in crystals.fields.Keys)
			{
				var crystal = (CrystalTemplate)crystals.ToJSON(key);
				crystal.Id = key;
				_crystals[key] = crystal;
			}
			var expertPacks = data.ToJSON(PlayerDataConstants.ExpertEpisodeData, new JSON());
			foreach (var key in expertPacks.fields.Keys)
			{
				var pack = (LevelPack)expertPacks.ToJSON(key);
				pack.id = key;
				_expertPacks[key] = pack;
			}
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
				_shipLevelRewards[template.EntityStatKey.ToLower()] = template;
			}
			_playerLevelExp = System.Array.ConvertAll(data.ToArray<JSON>(PlayerDataConstants.PlayerLevelExp), json => (PlayerLevelExpTemplate)json);
			_shipLevelExp = System.Array.ConvertAll(data.ToArray<JSON>(PlayerDataConstants.ShipLevelExp), json => (ShipLevelExpTemplate)json);
			_levels = new List<LevelData>(System.Array.ConvertAll(data.ToArray<JSON>(PlayerDataConstants.LevelData), json => (LevelData)json));
			_config = data.ToJSON(PlayerDataConstants.GameConfig, new JSON()).ToJSON(PlayerDataConstants.ConfigData, new JSON());
			Singleton<EntityStatManager>.Instance.LoadStatTables(data.ToJSON(PlayerDataConstants.EntityStatTables, new JSON()));
		}

		/// <summary>
		/// Crash coin to finish an appraisal now: "crystalUnlockCostPerTick" for every started
		/// "crystalUnlockTick" seconds still to go.
		/// </summary>
		public int GetCrystalUnlockCost(CrystalData crystalData)
		{
			long tick = System.Math.Max(1, GetConfigInt(PlayerDataConstants.CrystalUnlockTick));
			return (int)((crystalData.remainingSeconds + tick - 1) / tick) * GetConfigInt(PlayerDataConstants.CrystalUnlockCostPerTick);
		}

		/// <summary>
		/// A GameConfig value; 0 when it is not set.
		/// </summary>
		public int GetConfigInt(string key)
		{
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
			_shipLevelRewards.TryGetValue(entityStatKey.ToLower(), out template);
			return template;
		}

		/// <summary>
		/// Experience needed to reach level (1-based); the last entry for levels past the table.
		/// </summary>
		public long GetExpForPlayerLevel(long level)
		{
			return _playerLevelExp.Length == 0 ? 0 : _playerLevelExp[(int)System.Math.Min(System.Math.Max(level, 1), _playerLevelExp.Length) - 1].LevelExp;
		}

		public long GetExpForShipLevel(long level)
		{
			return _shipLevelExp.Length == 0 ? 0 : _shipLevelExp[(int)System.Math.Min(System.Math.Max(level, 1), _shipLevelExp.Length) - 1].LevelExp;
		}

		/// <summary>
		/// Every level in game data order.
		/// </summary>
		public List<LevelData> GetLevels()
		{
			return _levels;
		}

		/// <summary>
		/// GameConfig "maxShipLevel".
		/// </summary>
		public long GetMaxShipLevel()
		{
			return GetConfigInt(PlayerDataConstants.MaxShipLevel);
		}

		/// <summary>
		/// The bonuses of reaching level, from the player level table (the last entry past it).
		/// </summary>
		public PlayerLevelExpTemplate GetPlayerLevelRewards(long level)
		{
			return _playerLevelExp.Length == 0 ? new PlayerLevelExpTemplate() : _playerLevelExp[(int)System.Math.Min(System.Math.Max(level, 1), _playerLevelExp.Length) - 1];
		}

		public IDictionary<string, UpgradeTemplate> GetUpgradeTemplates()
		{
			return UpgradeTemplate.Templates;
		}

		public bool HasUpgradeTemplate(string templateId)
		{
			return templateId != null && UpgradeTemplate.Templates.ContainsKey(templateId);
		}

		public UpgradeTemplate GetUpgradeTemplate(string templateId)
		{
			return HasUpgradeTemplate(templateId) ? UpgradeTemplate.Templates[templateId] : null;
		}

		public bool HasShipTemplate(string templateId)
		{
			return templateId != null && ShipTemplate.Templates.ContainsKey(templateId);
		}

		public ShipTemplate GetShipTemplate(string templateId)
		{
			return HasShipTemplate(templateId) ? ShipTemplate.Templates[templateId] : null;
		}

		public bool HasConsumableTemplate(string templateId)
		{
			return templateId != null && ConsumableTemplate.Templates.ContainsKey(templateId);
		}

		public ConsumableTemplate GetConsumableTemplate(string templateId)
		{
			return HasConsumableTemplate(templateId) ? ConsumableTemplate.Templates[templateId] : null;
		}

		public bool HasDroidTemplate(string templateId)
		{
			return templateId != null && _droids.ContainsKey(templateId);
		}

		public DroidTemplate GetDroidTemplate(string templateId)
		{
			return HasDroidTemplate(templateId) ? _droids[templateId] : null;
		}

		public bool HasCrystalTemplate(string templateId)
		{
			return templateId != null && _crystals.ContainsKey(templateId);
		}

		public CrystalTemplate GetCrystalTemplate(string templateId)
		{
			return HasCrystalTemplate(templateId) ? _crystals[templateId] : null;
		}

		/// <summary>
		/// Null for an unknown pack.
		/// </summary>
		public LevelPack GetExpertEpisodePack(string levelPackId)
		{
			LevelPack pack;
			_expertPacks.TryGetValue(levelPackId ?? string.Empty, out pack);
			return pack;
		}
	}
}
