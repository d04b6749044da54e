/*
 * Holds the player's profile and turns edits into server calls. SendUpdate posts changed fields
 * under "player" to the "update" route, and Request posts a body to a named route. Both hand the
 * reply to HandleResponse, which maps "status" and, on success, folds the reply in through
 * ApplyResponse before calling back. Local checks, such as ship and droid ownership or
 * affordability, run first; they either report a ResponseStatus or return without posting. Spend
 * prices a cost through PreApprove and sends the new balances, which take effect only when the
 * server echoes them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using WyrmTale;

namespace Shell
{
	/// <summary>
	/// The player's profile as the server last sent it. Requests go out through Network; every
	/// reply with a "player" object is folded into playerData by UpdatePlayerData, which reports the
	/// change through OnPlayerDataDidChange.
	/// </summary>
	public class PlayerDataService : BaseService, IPlayerDataService
	{
		/// <summary>
		/// One server request; it must call onResponse once with (reached the server, reply).
		/// </summary>
		public delegate void NetworkCall(Action<bool, JSON> onResponse);

		/// <summary>
		/// Starts with empty settings and one empty squad, so preference and flag reads work before
		/// login and SetDroidSquad always has a squads[0] to replace.
		/// </summary>
		protected PlayerData _playerData = new PlayerData { Settings = new PlayerDataSettings(), DroidSquads = new[] { new DroidSquad() } };
		/// <summary>
		/// Slot count from the last reply that carried "droidSlots"; it lives outside PlayerData
		/// and sets no change bit.
		/// </summary>
		protected int _droidSlots;
		/// <summary>
		/// Set from a reply's "labDroidId"; RemoveLabDroid asks the server to set it to 0.
		/// </summary>
		protected long _labDroidId;

		/// <summary>
		/// Raised by ApplyResponse after playerData already holds the new values.
		/// </summary>
		public event Action<PlayerChange> OnPlayerDataDidChange;
		/// <summary>
		/// Raised once for every id in a reply's badge list, including ids that were already in the
		/// old set.
		/// </summary>
		public event Action<string> OnBadgeNotificationReceived;
		/// <summary>
		/// Raised after OnPlayerDataDidChange, and only when the change touches salvage, crash coin
		/// or droid parts.
		/// </summary>
		public event Action onAffordableDidChange;

		/// <summary>
		/// SetFlag calls this with the flag name after setting the flag and before any Store.
		/// </summary>
		public Action<string> onFlagDidChange { get; set; }

		public PlayerData playerData
		{
			get { return _playerData; }
		}

		public PlayerData GetPlayerData()
		{
			return _playerData;
		}

		/// <summary>
		/// Logs in with the token of an earlier session, or as a new player.
		/// </summary>
		public override IEnumerator StartService()
		{
			// Post adds the clientToken stored so far, which is null before any login; a reply
			// whose player holds a token makes it the token of later calls. serviceStartProgress
			// reaches 1 whether or not the login reached the server.
			yield return MakeCall(onResponse => Network.Instance.Post("login", new JSON(), onResponse), false);
			serviceStartProgress = 1f;
		}

		/// <summary>
		/// Runs one request as a coroutine step: the caller's yield ends once the callback has run,
		/// and a reply that reached the server is folded in before that.
		/// </summary>
		public IEnumerator MakeCall(NetworkCall networkCall, bool showLoading = true)
		{
			// When networkCall wraps Network.Post, the callback runs before networkCall returns,
			// so the loop below exits without waiting a frame.
			bool done = false;
			networkCall((result, response) =>
			{
				done = true;
				if (result)
				{
					// Failed calls are dropped here, and the caller is not told of the failure.
					HandlePlayerUpdated(response);
				}
			});
			while (!done)
			{
				// Waits one frame per check, for calls whose callback comes later.
				yield return null;
			}
		}

		#region Profile updates
		/// <summary>
		/// Entry point for replies that were received elsewhere; the resulting change is not
		/// returned.
		/// </summary>
		public void HandlePlayerUpdated(JSON responseJson)
		{
			ApplyResponse(responseJson);
		}

		/// <summary>
		/// Folds the reply's "player" object into playerData and raises the change events. Returns
		/// null when the reply has no player.
		/// </summary>
		protected PlayerChange ApplyResponse(JSON response)
		{
			// A null reply, or one without "player", returns null before any event and leaves
			// playerData unchanged.
			var player = response == null ? null : response.ToJSON("player");
			if (player == null)
			{
				return null;
			}
			var change = UpdatePlayerData(player);
			if (OnPlayerDataDidChange != null)
			{
				OnPlayerDataDidChange(change);
			}
			// E.g. a change with the Xp and Salvage bits raises both events; one with only Xp
			// raises just OnPlayerDataDidChange.
			if ((change.Changes & (PlayerChangeMask.Salvage | PlayerChangeMask.CrashCoin | PlayerChangeMask.DroidPart)) != 0 && onAffordableDidChange != null)
			{
				onAffordableDidChange();
			}
			return change;
		}

		/// <summary>
		/// Only the keys present in val change. Inventory items replace the owned item of the same
		/// "id"; the ids in "deleted" are removed and listed in the change's Deleted.
		/// </summary>
		public PlayerChange UpdatePlayerData(JSON val)
		{
			// delta records only the values this reply set, while pd is the live profile; each key
			// that is present is written to both.
			var change = new PlayerChange();
			var delta = change.Delta;
			var pd = _playerData;
			if (val.ContainsKey(PlayerDataConstants.Token))
			{
				// The token sets no change bit; Network sends it as the clientToken of every later
				// request.
				pd.Token = delta.Token = val.ToString(PlayerDataConstants.Token);
				Network.Instance.clientToken = pd.Token;
			}
			if (val.ContainsKey(PlayerDataConstants.Name))
			{
				pd.Name = delta.Name = val.ToString(PlayerDataConstants.Name);
				change.Changes |= PlayerChangeMask.Name;
			}
			if (val.ContainsKey(PlayerDataConstants.Exp))
			{
				pd.Xp = delta.Xp = val.ToLong(PlayerDataConstants.Exp);
				change.Changes |= PlayerChangeMask.Xp;
			}
			if (val.ContainsKey(PlayerDataConstants.Level))
			{
				pd.Level = delta.Level = val.ToLong(PlayerDataConstants.Level);
				change.Changes |= PlayerChangeMask.Level;
			}
			if (val.ContainsKey(PlayerDataConstants.Tier))
			{
				pd.Tier = delta.Tier = val.ToLong(PlayerDataConstants.Tier);
				change.Changes |= PlayerChangeMask.Tier;
			}
			if (val.ContainsKey(PlayerDataConstants.Lives))
			{
				pd.Lives = delta.Lives = val.ToInt(PlayerDataConstants.Lives);
				change.Changes |= PlayerChangeMask.Lives;
			}
			if (val.ContainsKey("friendCode"))
			{
				// The friend code is reported under the Friends bit.
				pd.FriendCode = delta.FriendCode = val.ToLong("friendCode");
				change.Changes |= PlayerChangeMask.Friends;
			}
			if (val.ContainsKey(PlayerDataConstants.TotalDaysLoggedIn))
			{
				pd.TotalDaysLoggedIn = delta.TotalDaysLoggedIn = val.ToLong(PlayerDataConstants.TotalDaysLoggedIn);
				change.Changes |= PlayerChangeMask.TotalDaysLoggedIn;
			}
			if (val.ContainsKey(PlayerDataConstants.MaxConsecutiveDaysLoggedIn))
			{
				pd.MaxConsecutiveDaysLoggedIn = delta.MaxConsecutiveDaysLoggedIn = val.ToLong(PlayerDataConstants.MaxConsecutiveDaysLoggedIn);
				change.Changes |= PlayerChangeMask.MaxConsecutiveDaysLoggedIn;
			}
			if (val.ContainsKey(PlayerDataConstants.OffensiveShipId))
			{
				pd.OffensiveShipId = delta.OffensiveShipId = val.ToLong(PlayerDataConstants.OffensiveShipId);
				change.Changes |= PlayerChangeMask.OffensiveShipId;
			}
			if (val.ContainsKey("labDroidId"))
			{
				// Kept in a field, not in pd or delta, so listeners see only the LabDroid bit and
				// read the droid through GetLabDroidData.
				_labDroidId = val.ToLong("labDroidId");
				change.Changes |= PlayerChangeMask.LabDroid;
			}
			if (val.ContainsKey("droidSlots"))
			{
				// No change bit is set, so a new slot count raises no event of its own.
				_droidSlots = val.ToInt("droidSlots");
			}
			// Either pool's key updates both pools, and a missing key falls back to the current
			// value. E.g. free 100, paid 50 and a reply with only paidSalvage 20 leave pd and
			// delta at free 100, paid 20.
			if (val.ContainsKey(PlayerDataConstants.FreeSalvage) || val.ContainsKey(PlayerDataConstants.PaidSalvage))
			{
				pd.FreeSalvage = delta.FreeSalvage = val.ToLong(PlayerDataConstants.FreeSalvage, pd.FreeSalvage);
				pd.PaidSalvage = delta.PaidSalvage = val.ToLong(PlayerDataConstants.PaidSalvage, pd.PaidSalvage);
				change.Changes |= PlayerChangeMask.Salvage;
			}
			// Same rule as salvage, applied to the two crash coin pools.
			if (val.ContainsKey(PlayerDataConstants.FreeCrashCoin) || val.ContainsKey(PlayerDataConstants.PaidCrashCoin))
			{
				pd.FreeCrashCoin = delta.FreeCrashCoin = val.ToLong(PlayerDataConstants.FreeCrashCoin, pd.FreeCrashCoin);
				pd.PaidCrashCoin = delta.PaidCrashCoin = val.ToLong(PlayerDataConstants.PaidCrashCoin, pd.PaidCrashCoin);
				change.Changes |= PlayerChangeMask.CrashCoin;
			}
			if (val.ContainsKey(PlayerDataConstants.DroidPart))
			{
				pd.DroidPart = delta.DroidPart = val.ToLong(PlayerDataConstants.DroidPart);
				change.Changes |= PlayerChangeMask.DroidPart;
			}
			if (val.ContainsKey(PlayerDataConstants.DroidSquads))
			{
				var squads = val.ToArray<JSON>(PlayerDataConstants.DroidSquads);
				// The whole squad array is replaced, not merged.
				pd.DroidSquads = delta.DroidSquads = System.Array.ConvertAll(squads, squad => (DroidSquad)squad);
				change.Changes |= PlayerChangeMask.DroidSquads;
			}
			if (val.ContainsKey(PlayerDataConstants.MissionStates))
			{
				// Both maps are filled from the same reply object; delta's map is filled
				// separately so the change lists the states this reply carried.
				MissionStateUtility.ParseMissionStates(val.ToJSON(PlayerDataConstants.MissionStates), pd.missionStates);
				MissionStateUtility.ParseMissionStates(val.ToJSON(PlayerDataConstants.MissionStates), delta.missionStates);
				change.Changes |= PlayerChangeMask.MissionStates;
			}
			if (val.ContainsKey("activeQuest"))
			{
				pd.ActiveQuest = delta.ActiveQuest = (QuestData)val.ToJSON("activeQuest");
				change.Changes |= PlayerChangeMask.ActiveQuest;
			}
			if (val.ContainsKey("settings"))
			{
				// Settings replace the whole object and set no change bit.
				pd.Settings = delta.Settings = (PlayerDataSettings)val.ToJSON("settings");
			}
			if (val.ContainsKey(PlayerDataConstants.Badges))
			{
				// The set is replaced, so a badge missing from this list is gone locally.
				pd.BadgeNotifications = delta.BadgeNotifications = new HashSet<string>(val.ToArray<string>(PlayerDataConstants.Badges));
				if (OnBadgeNotificationReceived != null)
				{
					foreach (var badge in pd.BadgeNotifications)
					{
						OnBadgeNotificationReceived(badge);
					}
				}
			}
			if (val.ContainsKey(PlayerDataConstants.AchievementStats))
			{
				var stats = val.ToJSON(PlayerDataConstants.AchievementStats);
				foreach (var key in stats.fields.Keys)
				{
					// Stats merge key by key; stats absent from the reply keep their old values.
					pd.AchievementStats[key] = delta.AchievementStats[key] = stats.ToLong(key);
				}
				change.Changes |= PlayerChangeMask.Achievements;
			}
			foreach (var item in val.ToArray<JSON>(PlayerDataConstants.Inventory))
			{
				// Each item goes into the live profile and into delta. Both calls return the same
				// bit, since the bit depends only on the item's type.
				change.Changes |= AddInventoryItem(pd, item) | AddInventoryItem(delta, item);
			}
			foreach (var id in val.ToArray<long>("deleted"))
			{
				// Deletions run after additions, so an id in both lists ends up removed from the
				// profile.
				change.Changes |= RemoveInventoryItem(id, change.Deleted);
			}
			return change;
		}

		protected PlayerChangeMask AddInventoryItem(PlayerData pd, JSON item)
		{
			// The item's "id" is set on the parsed object, so an item whose id is already owned
			// replaces the old entry.
			long id = item.ToLong("id");
			switch (item.ToString("type"))
			{
				case PlayerDataConstants.Ship:
					var ship = (ShipData)item;
					ship.Id = id;
					// Power is worked out only when the ship's template is known.
					if (ship.GetTemplate() != null)
					{
						ship.CalculatePower(this);
					}
					pd.Ships[id] = ship;
					return PlayerChangeMask.Ships;
				case PlayerDataConstants.Upgrade:
					var upgrade = (UpgradeData)item;
					upgrade.Id = id;
					pd.Upgrades[id] = upgrade;
					// The template index holds one upgrade per template. A later upgrade of the
					// same template overwrites the earlier one there, while both stay in Upgrades.
					pd.UpgradesByTemplateId[upgrade.TemplateId] = upgrade;
					return PlayerChangeMask.Upgrades;
				case PlayerDataConstants.Droid:
					var droid = (DroidData)item;
					droid.Id = id;
					pd.Droids[id] = droid;
					return PlayerChangeMask.Droids;
				case PlayerDataConstants.Consumable:
					var consumable = (ConsumableData)item;
					consumable.Id = id;
					pd.Consumables[id] = consumable;
					return PlayerChangeMask.Consumables;
				case PlayerDataConstants.Crystal:
					var crystal = (CrystalData)item;
					crystal.Id = id;
					// Crystals live in an array sorted by Slot: the old entry with this id is
					// dropped, the new one appended, then all are sorted. E.g. slots 0 and 2 plus
					// a new crystal in slot 1 give slots 0, 1, 2.
					var crystals = new List<CrystalData>(pd.Crystals);
					crystals.RemoveAll(c => c.Id == id);
					crystals.Add(crystal);
					crystals.Sort((a, b) => a.Slot.CompareTo(b.Slot));
					pd.Crystals = crystals.ToArray();
					return PlayerChangeMask.Crystals;
				default:
					// An unknown type changes nothing and sets no bit.
					return PlayerChangeMask.None;
			}
		}

		protected PlayerChangeMask RemoveInventoryItem(long id, InventoryData deleted)
		{
			var pd = _playerData;
			// The id is checked against every collection; each collection that holds it loses the
			// item and adds its bit.
			var mask = PlayerChangeMask.None;
			if (pd.Ships.ContainsKey(id))
			{
				// The removed item is copied into Deleted before removal, so listeners can still
				// read it.
				deleted.Ships[id] = pd.Ships[id];
				pd.Ships.Remove(id);
				mask |= PlayerChangeMask.Ships;
			}
			if (pd.Upgrades.ContainsKey(id))
			{
				deleted.Upgrades[id] = pd.Upgrades[id];
				// The template index entry is dropped first, while the upgrade is still present to
				// supply its TemplateId.
				pd.UpgradesByTemplateId.Remove(pd.Upgrades[id].TemplateId);
				pd.Upgrades.Remove(id);
				mask |= PlayerChangeMask.Upgrades;
			}
			if (pd.Droids.ContainsKey(id))
			{
				deleted.Droids[id] = pd.Droids[id];
				pd.Droids.Remove(id);
				mask |= PlayerChangeMask.Droids;
			}
			if (pd.Consumables.ContainsKey(id))
			{
				deleted.Consumables[id] = pd.Consumables[id];
				pd.Consumables.Remove(id);
				mask |= PlayerChangeMask.Consumables;
			}
			if (System.Array.Exists(pd.Crystals, c => c.Id == id))
			{
				// Crystals with the id go to Deleted, and the array keeps only the rest.
				deleted.Crystals = System.Array.FindAll(pd.Crystals, c => c.Id == id);
				pd.Crystals = System.Array.FindAll(pd.Crystals, c => c.Id != id);
				mask |= PlayerChangeMask.Crystals;
			}
			return mask;
		}

		/// <summary>
		/// Sends the changed part of the profile; the server's echo is folded in as any reply is.
		/// </summary>
		protected void SendUpdate(JSON player, Action<PlayerChange> success, Action<ResponseStatus> error)
		{
			// After Post adds the token, the body holds "player" and "clientToken".
			Network.Instance.Post("update", new JSON { {"player", player} }, (result, response) => HandleResponse(result, response, success, error));
		}

		protected void HandleResponse(bool result, JSON response, Action<PlayerChange> success, Action<ResponseStatus> error)
		{
			// A post that failed to reach the server counts as UnknownNetworkError; any status but
			// Successful, including a missing one, goes to error.
			var status = result ? NetworkUtil.StringToStatus(response.ToString("status", string.Empty)) : ResponseStatus.UnknownNetworkError;
			if (status == ResponseStatus.Successful)
			{
				// A successful reply without a player still calls success, with an empty change.
				var change = ApplyResponse(response) ?? new PlayerChange();
				if (success != null)
				{
					success(change);
				}
			}
			else if (error != null)
			{
				error(status);
			}
		}

		protected static JSON ShipToJSON(ShipData ship)
		{
			// The template id is sent under "gameData". Only these fields go out, so edits made
			// elsewhere on a copy are not sent.
			return new JSON
			{
				{"id", ship.Id},
				{"type", PlayerDataConstants.Ship},
				{"gameData", ship.TemplateId},
				{PlayerDataConstants.Exp, ship.Xp},
				{PlayerDataConstants.Level, ship.Level},
				{PlayerDataConstants.Tier, ship.Tier},
				{PlayerDataConstants.Health, ship.Health},
				{PlayerDataConstants.OffensiveLoadouts, System.Array.ConvertAll(ship.OffensiveLoadouts, loadout => (JSON)loadout)},
				{PlayerDataConstants.CurrentOffensiveSlot, ship.CurrentOffensiveSlot}
			};
		}
		#endregion

		#region Preferences and flags
		public float GetPreferenceFloat(PlayerDataConstants.Settings.PreferenceKey preferenceKey, float defaultValue = 0)
		{
			return _playerData.Settings.GetPreferenceFloat(preferenceKey, defaultValue);
		}

		public void SetPreferenceFloat(PlayerDataConstants.Settings.PreferenceKey preferenceKey, float value)
		{
			// Store runs only when Settings.SetFloat returns true; the Int and String setters
			// below follow the same rule.
			if (_playerData.Settings.SetFloat(preferenceKey, value))
			{
				_playerData.Settings.Store();
			}
		}

		public int GetPreferenceInt(PlayerDataConstants.Settings.PreferenceKey preferenceKey, int defaultValue = 0)
		{
			return _playerData.Settings.GetPreferenceInt(preferenceKey, defaultValue);
		}

		public void SetPreferenceInt(PlayerDataConstants.Settings.PreferenceKey preferenceKey, int value)
		{
			if (_playerData.Settings.SetInt(preferenceKey, value))
			{
				_playerData.Settings.Store();
			}
		}

		public string GetPreferenceString(PlayerDataConstants.Settings.PreferenceKey preferenceKey, string defaultValue = "")
		{
			return _playerData.Settings.GetPreferenceString(preferenceKey, defaultValue);
		}

		public void SetPreferenceString(PlayerDataConstants.Settings.PreferenceKey preferenceKey, string value)
		{
			if (_playerData.Settings.SetString(preferenceKey, value))
			{
				_playerData.Settings.Store();
			}
		}

		public bool GetFlag(string flagName)
		{
			return _playerData.Settings.GetFlag(flagName);
		}

		public void SetFlag(string flagName, bool value, bool storeServer = true)
		{
			// With storeServer false, the flag is set and the listener told, but Store is not
			// called.
			_playerData.Settings.SetFlag(flagName, value);
			if (onFlagDidChange != null)
			{
				onFlagDidChange(flagName);
			}
			if (storeServer)
			{
				_playerData.Settings.Store();
			}
		}
		#endregion

		#region Ships and loadouts
		public long GetFriendCode()
		{
			return _playerData.FriendCode;
		}

		public ShipData GetShip(long shipId)
		{
			return _playerData.GetShip(shipId);
		}

		/// <summary>
		/// Null while the player has no offensive ship.
		/// </summary>
		public ShipData GetActiveShip()
		{
			// Looks up OffensiveShipId among the owned ships.
			return GetShip(_playerData.OffensiveShipId);
		}

		public void SetActiveShip(long shipId, Action<PlayerChange> success = null, Action<ResponseStatus> error = null)
		{
			// A ship the player does not own is rejected without a request. Otherwise the active
			// ship changes only when the reply carries OffensiveShipId.
			if (GetShip(shipId) == null)
			{
				if (error != null) error(ResponseStatus.InvalidShip);
				return;
			}
			SendUpdate(new JSON { {PlayerDataConstants.OffensiveShipId, shipId} }, success, error);
		}

		public ShipLoadout GetLoadout()
		{
			var ship = GetActiveShip();
			return ship == null ? null : ship.OffensiveLoadout;
		}

		/// <summary>
		/// Replaces the current loadout of the loadout's ship. Every droid must be owned (0 is an
		/// empty slot), or error gets InvalidLoadout.
		/// </summary>
		public void SetLoadout(ShipLoadout loadout, Action<PlayerChange> success = null, Action<ResponseStatus> error = null)
		{
			var ship = GetShip(loadout.shipId);
			// A loadout naming an unowned ship, or any nonzero droid id the player does not own,
			// is rejected before posting.
			if (ship == null || System.Array.Exists(loadout.droidIds, id => id != 0 && GetDroid(id) == null))
			{
				if (error != null) error(ResponseStatus.InvalidLoadout);
				return;
			}
			// The copy gets its own loadouts array, so setting OffensiveLoadout on it leaves the
			// live ship unchanged until the reply arrives.
			var changed = new ShipData(ship) { OffensiveLoadouts = (ShipLoadout[])ship.OffensiveLoadouts.Clone(), CurrentOffensiveSlot = ship.CurrentOffensiveSlot };
			changed.OffensiveLoadout = loadout;
			// Sent as an inventory item, so the echoed ship replaces the owned one by id in
			// AddInventoryItem.
			SendUpdate(new JSON { {PlayerDataConstants.Inventory, new[] { ShipToJSON(changed) }} }, success, error);
		}

		public int GetShipMaxHealth(ShipData shipData = null)
		{
			shipData = shipData ?? GetActiveShip();
			// With no ship passed and no active ship, the result is 0.
			return shipData == null ? 0 : (int)shipData.CalculateMaxHealth(this);
		}

		public float GetCurrentShipHealth()
		{
			var ship = GetActiveShip();
			return ship == null ? 0f : ship.Health;
		}

		/// <summary>
		/// The ship's level reward for its level, then the modifiers of every completed upgrade that
		/// fits the ship's type (body upgrades fit every ship).
		/// </summary>
		public List<EntityStatModifier> GetShipStatModifiers(ShipData shipData)
		{
			// In the result, level reward modifiers come first, then upgrade modifiers in the
			// order Upgrades enumerates.
			var modifiers = new List<EntityStatModifier>();
			var template = shipData.GetTemplate();
			if (template == null)
			{
				// A ship with no known template gets no modifiers.
				return modifiers;
			}
			var levelRewards = ServicesManager.gameDataService.GetShipLevelRewardTemplate(template.EntityStatKey);
			ShipLevelModifiers levelModifiers;
			// The ship's level, cast to int, is the key into the reward table; a level without an
			// entry adds nothing.
			if (levelRewards != null && levelRewards.StatModifiers.TryGetValue((int)shipData.Level, out levelModifiers))
			{
				modifiers.AddRange(levelModifiers.GetStatModifiers());
			}
			var category = UpgradeTemplate.GetUpgradeCategoryFromShipType(template.Type);
			foreach (var upgrade in _playerData.Upgrades.Values)
			{
				var upgradeTemplate = upgrade.GetTemplate();
				// Incomplete upgrades, and those with unknown templates, add nothing.
				if (upgrade.Completed && upgradeTemplate != null && (upgradeTemplate.Category == category || upgradeTemplate.Category == UpgradeCategory.Body))
				{
					modifiers.AddRange(upgradeTemplate.Modifiers);
				}
			}
			return modifiers;
		}

		public void GetHighestShipLevels(out long highestFighterLevel, out long highestMechLevel)
		{
			// Ships with unknown templates or other ship types leave both values unchanged; with
			// no ships the results are 0 and 0.
			highestFighterLevel = 0;
			highestMechLevel = 0;
			foreach (var ship in _playerData.Ships.Values)
			{
				var template = ship.GetTemplate();
				if (template != null && template.Type == ShipType.Fighter)
				{
					highestFighterLevel = Math.Max(highestFighterLevel, ship.Level);
				}
				else if (template != null && template.Type == ShipType.Mech)
				{
					highestMechLevel = Math.Max(highestMechLevel, ship.Level);
				}
			}
		}

		/// <summary>
		/// Repairs cost salvage per missing point of health (GameConfig "shipHeal"); a partial repair
		/// mends what the player can afford. success gets whether the ship is now at full health.
		/// </summary>
		public void RepairShipRequest(long shipId, bool fullRepair, Action<bool, PlayerChange> success, Action<ResponseStatus> fail)
		{
			var ship = GetShip(shipId);
			if (ship == null)
			{
				if (fail != null) fail(ResponseStatus.InvalidShip);
				return;
			}
			// Worked case: max 100, health 40, healCost 3, salvage 100. A full repair wants 60
			// points costing 180, more than 100, so fail gets NotEnoughSalvage. A partial repair
			// takes 100 / 3 = 33 points for 99 salvage and ends at 73, so success gets false.
			long maxHealth = (long)ship.CalculateMaxHealth(this);
			// Clamped to at least 1, so the division below never divides by zero and every point
			// costs something.
			long healCost = Math.Max(1, ServicesManager.gameDataService.GetConfigInt(PlayerDataConstants.ShipHeal));
			long points = Math.Min(maxHealth - ship.Health, fullRepair ? long.MaxValue : _playerData.TotalSalvage / healCost);
			// Zero points means either full health (RepairNotNeeded) or too little salvage for one
			// point (NotEnoughSalvage). The price check catches full repairs the player cannot
			// afford.
			if (points <= 0 || points * healCost > _playerData.TotalSalvage)
			{
				if (fail != null) fail(points <= 0 && ship.Health >= maxHealth ? ResponseStatus.RepairNotNeeded : ResponseStatus.NotEnoughSalvage);
				return;
			}
			// A copy with raised health; the live ship changes only from the server's echo.
			var repaired = new ShipData(ship) { Health = ship.Health + points, OffensiveLoadouts = ship.OffensiveLoadouts, CurrentOffensiveSlot = ship.CurrentOffensiveSlot };
			// Spend prices the salvage, free pool first, and the repaired ship goes in the same
			// update, so both change together.
			var update = Spend(new InventoryItemTemplate(PlayerDataConstants.Salvage, (int)(points * healCost)));
			update[PlayerDataConstants.Inventory] = new[] { ShipToJSON(repaired) };
			// Full health is judged from the local copy against the maxHealth computed above, not
			// from the reply.
			SendUpdate(update, change => { if (success != null) success(repaired.Health >= maxHealth, change); }, fail);
		}
		#endregion

		#region Upgrades
		public UpgradeData GetUpgrade(long upgradeId)
		{
			return _playerData.GetUpgrade(upgradeId);
		}

		public UpgradeData GetUpgradeByTemplateId(string templateId)
		{
			return _playerData.GetUpgradeByTemplateId(templateId);
		}

		public IDictionary<long, UpgradeData> GetUpgrades()
		{
			return _playerData.Upgrades;
		}

		/// <summary>
		/// Ids the player does not own are left out.
		/// </summary>
		public IDictionary<long, UpgradeData> GetUpgrades(IDictionary<UpgradeType, long> upgradeIds)
		{
			// Keyed by upgrade id, so the UpgradeType keys are dropped and two types naming one id
			// give one entry.
			var result = new Dictionary<long, UpgradeData>();
			foreach (var id in upgradeIds.Values)
			{
				var upgrade = GetUpgrade(id);
				if (upgrade != null)
				{
					result[id] = upgrade;
				}
			}
			return result;
		}
		#endregion

		#region Droids and squads
		public DroidData GetDroid(long droidId)
		{
			return _playerData.GetDroid(droidId);
		}

		public IDictionary<long, DroidData> GetDroids()
		{
			return _playerData.Droids;
		}

		/// <summary>
		/// Ids the player does not own are left out.
		/// </summary>
		public IDictionary<long, DroidData> GetDroids(long[] droidIds)
		{
			// Duplicate ids collapse into one entry.
			var result = new Dictionary<long, DroidData>();
			foreach (var id in droidIds)
			{
				var droid = GetDroid(id);
				if (droid != null)
				{
					result[id] = droid;
				}
			}
			return result;
		}

		public long GetHighestDroidLevel(Dictionary<long, DroidData> droidsList)
		{
			// An empty list gives 0.
			long highest = 0;
			foreach (var droid in droidsList.Values)
			{
				highest = Math.Max(highest, droid.Level);
			}
			return highest;
		}

		public DroidSquad GetDroidSquad(int slot = 0)
		{
			var squads = _playerData.DroidSquads;
			// A slot past the end, or no squads at all, gives null.
			return squads != null && slot < squads.Length ? squads[slot] : null;
		}

		public void SetDroidSquad(DroidSquad droidSquad, Action<PlayerChange> success = null, Action<ResponseStatus> error = null)
		{
			// Any nonzero droid id the player does not own rejects the squad; 0 marks an empty
			// place.
			if (System.Array.Exists(droidSquad.droidIds, id => id != 0 && GetDroid(id) == null))
			{
				if (error != null) error(ResponseStatus.InvalidDroidSquad);
				return;
			}
			// Only squad 0 is replaced; the rest are sent as they are. The array is cloned, so the
			// live squads stay as they are until the echo.
			var squads = (DroidSquad[])_playerData.DroidSquads.Clone();
			squads[0] = droidSquad;
			SendUpdate(new JSON { {PlayerDataConstants.DroidSquads, System.Array.ConvertAll(squads, squad => (JSON)squad)} }, success, error);
		}

		/// <summary>
		/// Takes the droid out of the active squad and out of every ship's loadouts.
		/// </summary>
		public void UnassignCrewDroidFromAll(long droidId)
		{
			// Squads drop the id and shrink, while loadouts put 0 in its place so slot positions
			// hold. Every squad is filtered, not only the first.
			var squads = System.Array.ConvertAll(_playerData.DroidSquads, squad => new DroidSquad { droidIds = System.Array.FindAll(squad.droidIds, id => id != droidId) });
			var ships = new List<JSON>();
			foreach (var ship in _playerData.Ships.Values)
			{
				var loadouts = System.Array.ConvertAll(ship.OffensiveLoadouts, loadout => new ShipLoadout { shipId = loadout.shipId, droidIds = System.Array.ConvertAll(loadout.droidIds, id => id == droidId ? 0 : id) });
				// Every ship is resent, even ships whose loadouts never held the droid.
				ships.Add(ShipToJSON(new ShipData(ship) { OffensiveLoadouts = loadouts, CurrentOffensiveSlot = ship.CurrentOffensiveSlot }));
			}
			// No callbacks are passed, so failures are not reported.
			SendUpdate(new JSON { {PlayerDataConstants.DroidSquads, System.Array.ConvertAll(squads, squad => (JSON)squad)}, {PlayerDataConstants.Inventory, ships.ToArray()} }, null, null);
		}

		/// <summary>
		/// The player holds as many droids as droid slots; GameConfig "droids" caps the slots.
		/// </summary>
		public bool HasDroidSlotMax()
		{
			// Compares the slot count, not the number of droids held, with the cap.
			return _droidSlots >= ServicesManager.gameDataService.GetConfigInt(PlayerDataConstants.PlayerMaxValuesDroids);
		}

		public bool HasAvailableDroidSlot()
		{
			return _playerData.Droids.Count < _droidSlots;
		}

		/// <summary>
		/// Buys GameConfig "droidSlotsPurchaseSize" slots for "droidSlotCost" crash coin, if the
		/// player can afford them and is below the cap.
		/// </summary>
		public void BuyDroidSlot()
		{
			var gameData = ServicesManager.gameDataService;
			var item = new DroidSlotItem(gameData.GetConfigInt(PlayerDataConstants.DroidSlotsBuyCost));
			// At the cap, or when the slots are unaffordable, nothing is sent and no one is told.
			if (HasDroidSlotMax() || !IsAffordable(item))
			{
				return;
			}
			var update = Spend(item.Cost);
			// The new count is sent, not an increment; e.g. 10 slots and a purchase size of 5 send
			// 15.
			update["droidSlots"] = _droidSlots + gameData.GetConfigInt(PlayerDataConstants.DroidSlotsBuySize);
			SendUpdate(update, null, null);
		}

		public void FuseDroids(long fusorId, long[] fuseeIds, Action<DroidLevelDiff[]> cbOnDroidLevelUp = null)
		{
			// Only the ids are sent; the server does the fusion, and its reply updates droids like
			// any other reply.
			Request("fuseDroids", new JSON { {"fusorId", fusorId}, {"fuseeIds", fuseeIds} }, null, null);
		}

		public void SetLabDroid(long droidId)
		{
			// An unowned droid is ignored without a request.
			if (GetDroid(droidId) != null)
			{
				SendUpdate(new JSON { {"labDroidId", droidId} }, null, null);
			}
		}

		public void RemoveLabDroid()
		{
			SendUpdate(new JSON { {"labDroidId", 0} }, null, null);
		}

		/// <summary>
		/// Null while no droid is in the laboratory.
		/// </summary>
		public DroidData GetLabDroidData()
		{
			return GetDroid(_labDroidId);
		}
		#endregion

		#region Currencies and purchases
		public long GetTotalCrashCoin()
		{
			return _playerData.TotalCrashCoin;
		}

		public long GetTotalSalvage()
		{
			return _playerData.TotalSalvage;
		}

		/// <summary>
		/// The balance of a currency named as in costs: "salvage", "crashCoin", "droidPart", or one
		/// pool such as "paidSalvage". Anything else is 0.
		/// </summary>
		protected long GetBalance(string item)
		{
			switch (item)
			{
				// The three totals cover both pools; the pool names each read a single pool.
				case PlayerDataConstants.Salvage: return _playerData.TotalSalvage;
				case PlayerDataConstants.FreeSalvage: return _playerData.FreeSalvage;
				case PlayerDataConstants.PaidSalvage: return _playerData.PaidSalvage;
				case PlayerDataConstants.CrashCoin: return _playerData.TotalCrashCoin;
				case PlayerDataConstants.FreeCrashCoin: return _playerData.FreeCrashCoin;
				case PlayerDataConstants.PaidCrashCoin: return _playerData.PaidCrashCoin;
				case PlayerDataConstants.DroidPart: return _playerData.DroidPart;
				default: return 0;
			}
		}

		/// <summary>
		/// A purchasable without a cost is free.
		/// </summary>
		public bool IsAffordable(IPurchasable purchasableItem)
		{
			var cost = purchasableItem.Cost;
			// An item GetBalance does not know has a balance of 0, so only a cost of 0 or less
			// passes.
			return cost == null || GetBalance(cost.Item) >= cost.Amount;
		}

		/// <summary>
		/// How many of what the item sells the player holds: the currency for currency bundles, the
		/// stack of the consumable for boosts and bolt-ons, the active ship's health, or droid slots.
		/// </summary>
		public int GetInventoryCount(IPurchasable purchasableItem)
		{
			var bundle = purchasableItem as ShopBundle;
			// For bundles, the first reward names the consumable counted below; other purchasables
			// leave item null.
			string item = bundle != null && bundle.Reward != null && bundle.Reward.Length > 0 ? bundle.Reward[0].Item : null;
			switch (purchasableItem.Category)
			{
				case ShopBundle.CategoryType.Salvage:
					// The long balances are cast to int for the count.
					return (int)_playerData.TotalSalvage;
				case ShopBundle.CategoryType.CrashCoin:
					return (int)_playerData.TotalCrashCoin;
				case ShopBundle.CategoryType.Health:
					return (int)GetCurrentShipHealth();
				case ShopBundle.CategoryType.DroidSlot:
					return _droidSlots;
				case ShopBundle.CategoryType.Boost:
				case ShopBundle.CategoryType.BoltOn:
					long count = 0;
					// Quantities of every consumable whose template matches the reward are summed,
					// so split stacks count together.
					foreach (var consumable in _playerData.Consumables.Values)
					{
						count += consumable.TemplateId == item ? consumable.Quantity : 0;
					}
					return (int)count;
				default:
					return 0;
			}
		}

		/// <summary>
		/// The currency fields after paying cost: free pools are spent before paid ones.
		/// </summary>
		protected JSON Spend(InventoryItemTemplate cost)
		{
			// No rewards are passed, so the result is the current balances less the cost. E.g.
			// free salvage 30, paid 50 and a cost of 40 salvage send free 0, paid 40.
			var change = PreApprove(cost, new InventoryItemTemplate[0]).Delta;
			return new JSON
			{
				{PlayerDataConstants.FreeSalvage, change.FreeSalvage}, {PlayerDataConstants.PaidSalvage, change.PaidSalvage},
				{PlayerDataConstants.FreeCrashCoin, change.FreeCrashCoin}, {PlayerDataConstants.PaidCrashCoin, change.PaidCrashCoin},
				{PlayerDataConstants.DroidPart, change.DroidPart}
			};
		}

		/// <summary>
		/// The currencies expected once the server has taken cost and given the rewards; rewards
		/// go to the free pools.
		/// </summary>
		public PlayerChange PreApprove(InventoryItemTemplate cost, InventoryItemTemplate[] rewards)
		{
			var change = new PlayerChange();
			var delta = change.Delta;
			var pd = _playerData;
			// Every balance starts as the current value, so currencies that the cost and rewards
			// leave alone are returned unchanged.
			delta.FreeSalvage = pd.FreeSalvage;
			delta.PaidSalvage = pd.PaidSalvage;
			delta.FreeCrashCoin = pd.FreeCrashCoin;
			delta.PaidCrashCoin = pd.PaidCrashCoin;
			delta.DroidPart = pd.DroidPart;
			if (cost != null)
			{
				long fromFree;
				// Only the three totals are priced; any other item leaves the balances as they are
				// and sets no bit.
				switch (cost.Item)
				{
					case PlayerDataConstants.Salvage:
						// Free is spent first and the rest comes from paid: a cost of 40 against
						// free 30 takes 30 free and 10 paid.
						fromFree = Math.Min(cost.Amount, delta.FreeSalvage);
						delta.FreeSalvage -= fromFree;
						delta.PaidSalvage -= cost.Amount - fromFree;
						change.Changes |= PlayerChangeMask.Salvage;
						break;
					case PlayerDataConstants.CrashCoin:
						fromFree = Math.Min(cost.Amount, delta.FreeCrashCoin);
						delta.FreeCrashCoin -= fromFree;
						delta.PaidCrashCoin -= cost.Amount - fromFree;
						change.Changes |= PlayerChangeMask.CrashCoin;
						break;
					case PlayerDataConstants.DroidPart:
						delta.DroidPart -= cost.Amount;
						change.Changes |= PlayerChangeMask.DroidPart;
						break;
				}
			}
			// Rewards always go to the free pool.
			foreach (var reward in rewards)
			{
				switch (reward.Item)
				{
					case PlayerDataConstants.Salvage:
						delta.FreeSalvage += reward.Amount;
						change.Changes |= PlayerChangeMask.Salvage;
						break;
					case PlayerDataConstants.CrashCoin:
						delta.FreeCrashCoin += reward.Amount;
						change.Changes |= PlayerChangeMask.CrashCoin;
						break;
					case PlayerDataConstants.DroidPart:
						delta.DroidPart += reward.Amount;
						change.Changes |= PlayerChangeMask.DroidPart;
						break;
				}
			}
			return change;
		}

		public PlayerChange PreApprove(InventoryItemTemplate cost, InventoryItemTemplate rewards)
		{
			// A single reward goes through the array form.
			return PreApprove(cost, new[] { rewards });
		}

		/// <summary>
		/// True when the server succeeded and its player holds the currency totals that
		/// PreApprove expected.
		/// </summary>
		public bool VerifyPreApproval(PlayerChange approvedChange, JSON response)
		{
			// Returns false when the reply is missing, has no player, or has a status other than
			// Successful.
			var player = response == null ? null : response.ToJSON("player");
			if (player == null || NetworkUtil.StringToStatus(response.ToString("status", string.Empty)) != ResponseStatus.Successful)
			{
				return false;
			}
			var delta = approvedChange.Delta;
			// Fields absent from the player fall back to the expected value, and the pools are
			// compared by their sum. E.g. with expected free 0, paid 40, a reply of free 10, paid
			// 30 passes, and a reply with only droidPart also passes the salvage test.
			return player.ToLong(PlayerDataConstants.FreeSalvage, delta.FreeSalvage) + player.ToLong(PlayerDataConstants.PaidSalvage, delta.PaidSalvage) == delta.TotalSalvage
				&& player.ToLong(PlayerDataConstants.FreeCrashCoin, delta.FreeCrashCoin) + player.ToLong(PlayerDataConstants.PaidCrashCoin, delta.PaidCrashCoin) == delta.TotalCrashCoin
				&& player.ToLong(PlayerDataConstants.DroidPart, delta.DroidPart) == delta.DroidPart;
		}

		/// <summary>
		/// Asks the server whether a store purchase was made; only its answer unlocks.
		/// </summary>
		public void CheckNintendoPurchase(Action<bool> callback)
		{
			// Success of the "purchase" route gives true; any error status, including a network
			// failure, gives false.
			Request("purchase", new JSON(), change => callback(true), status => callback(false));
		}
		#endregion

		#region Consumables
		public ConsumableData GetConsumable(long consumableId)
		{
			ConsumableData consumable;
			// An id the player does not own leaves consumable null.
			_playerData.Consumables.TryGetValue(consumableId, out consumable);
			return consumable;
		}

		/// <summary>
		/// Ids the player does not own, or whose template is unknown, add nothing.
		/// </summary>
		public List<EntityStatModifier> GetConsumableModifiers(List<long> consumableIds)
		{
			var modifiers = new List<EntityStatModifier>();
			foreach (var id in consumableIds)
			{
				var consumable = GetConsumable(id);
				var template = consumable == null ? null : consumable.GetTemplate();
				if (template != null)
				{
					modifiers.AddRange(template.Modifiers);
				}
			}
			return modifiers;
		}

		public List<EntityStatModifier> GetConsumableModifiers(long[] consumableIds)
		{
			// The array is copied into a list and handled by the list form.
			return GetConsumableModifiers(new List<long>(consumableIds));
		}
		#endregion

		#region Missions and achievements
		public MissionState GetMissionState(LevelData levelData)
		{
			return _playerData.GetMissionState(levelData);
		}

		public MissionState GetMissionState(string missionId)
		{
			return _playerData.GetMissionStateByLevelID(missionId);
		}

		public int GetCompleteMissionCount()
		{
			int count = 0;
			foreach (var state in _playerData.missionStates.Values)
			{
				// Only Completed states are counted.
				count += state == MissionState.Completed ? 1 : 0;
			}
			return count;
		}

		/// <summary>
		/// The completed level that comes last in level order; null when none is completed.
		/// </summary>
		public LevelData GetLastCompletedMission()
		{
			return FindLastLevel(state => state == MissionState.Completed);
		}

		/// <summary>
		/// The last level in level order that is not locked; null when all are.
		/// </summary>
		public LevelData GetHighestUnlockedMission()
		{
			return FindLastLevel(state => state != MissionState.Locked && state != MissionState.LockedByLevel);
		}

		protected LevelData FindLastLevel(Predicate<MissionState> match)
		{
			LevelData result = null;
			foreach (var level in ServicesManager.gameDataService.GetLevels())
			{
				MissionState state;
				// Levels follow GetLevels order and the last match wins; a level with no mission
				// state never matches.
				if (_playerData.missionStates.TryGetValue(level.id, out state) && match(state))
				{
					result = level;
				}
			}
			return result;
		}

		public long GetAchievementStat(string statKey)
		{
			long value;
			// A stat never received reads as 0.
			_playerData.AchievementStats.TryGetValue(statKey, out value);
			return value;
		}

		public void SetAchievementStat(string statKey, long value)
		{
			// Only this key is sent; UpdatePlayerData merges stats by key, so the other stats keep
			// their values.
			SendUpdate(new JSON { {PlayerDataConstants.AchievementStats, new JSON { {statKey, value} }} }, null, null);
		}

		public ExpertSectorProgress GetExpertSectorProgress(string levelPack, string sector)
		{
			List<ExpertSectorProgress> progress;
			_playerData.ExpertMissionProgress.TryGetValue(levelPack, out progress);
			// An unknown level pack or sector gives null.
			return progress == null ? null : progress.Find(p => p.sector == sector);
		}

		public void TrySkipTutorial(Action<bool> callback)
		{
			// callback gets true on success and false on any error.
			Request("skipTutorial", new JSON(), change => callback(true), status => callback(false));
		}

		public void RestoreLivesRequest(bool fullRestore, Action<bool, PlayerChange> onSuccess, Action<ResponseStatus> onFail)
		{
			// onSuccess gets the requested fullRestore flag, not whether lives are now full.
			Request("restoreLives", new JSON { {"fullRestore", fullRestore} }, change => onSuccess(fullRestore, change), onFail);
		}
		#endregion

		#region Crystals, dogfights, quests and gifts (server rules)
		public int GetCrystalCount()
		{
			return _playerData.Crystals.Length;
		}

		public void AppraiseCrystal(int slotIndex)
		{
			// The server appraises the crystal; the result arrives through the player object in
			// its reply.
			Request("appraiseCrystal", new JSON { {"slot", slotIndex} }, null, null);
		}

		public void ClaimCrystal(int slotIndex, long crashCoin, Action<ResponseStatus> fail = null)
		{
			// The crash coin amount is sent along with the slot; the outcome comes from the
			// server's reply.
			Request("claimCrystal", new JSON { {"slot", slotIndex}, {PlayerDataConstants.CrashCoin, crashCoin} }, null, fail);
		}

		public void ClaimDogfightCrystal(Action<ResponseStatus> fail)
		{
			Request("claimDogfightCrystal", new JSON(), null, fail);
		}

		public DogfightCrystalData GetDogfightCrystal()
		{
			// Returns the first crystal in the dictionary's enumeration order, or null when there
			// is none.
			foreach (var crystal in _playerData.DogfightCrystals.Values)
			{
				return crystal;
			}
			return null;
		}

		public PublicProfile GetDogfightMatch(int index)
		{
			return null;
		}

		public void GetDogfightData(Action<DogfightMatchData> callback, bool payRefresh = false)
		{
			// callback runs only on success, after the reply has updated DogfightMatches; failures
			// give no callback.
			Request("dogfightMatches", new JSON { {"payRefresh", payRefresh} }, change => callback(_playerData.DogfightMatches), null);
		}

		public DogfightMatchData GetDogfightMatchData()
		{
			return _playerData.DogfightMatches;
		}

		public void GiftRequest(GiftType giftType, string rewardId, Action<PlayerChange> successCallback, Action<ResponseStatus> errorCallback)
		{
			Request("gift", new JSON { {"giftType", giftType}, {"rewardId", rewardId} }, successCallback, errorCallback);
		}

		public IEnumerator DisplayGiftRewards(PlayerChange playerChange)
		{
			yield break;
		}

		public void GetNewQuest()
		{
			Request("newQuest", new JSON(), null, null);
		}

		public void SetQuestStat(string questId, int sector, string statKey, long value)
		{
			// All four values are sent as given.
			Request("questStat", new JSON { {"questId", questId}, {"sector", sector}, {"stat", statKey}, {"value", value} }, null, null);
		}

		public void ClaimQuest()
		{
			Request("claimQuest", new JSON(), null, null);
		}

		public void DeleteActiveQuest()
		{
			Request("deleteQuest", new JSON(), null, null);
		}

		protected void Request(string route, JSON body, Action<PlayerChange> success, Action<ResponseStatus> error)
		{
			// Uses the same reply handling as SendUpdate, for routes that take their own bodies.
			Network.Instance.Post(route, body, (result, response) => HandleResponse(result, response, success, error));
		}
		#endregion
	}
}
