// Stands in for the game's server, the far end of Shell.Network: it keeps each player's profile
// as JSON, made empty at the first login, changes it only as the requests ask (the start and end of a
// story mission among them), and answers from it.
// A test's own call may set a profile with GameServer.Fund; a client's update cannot raise a balance.
// A store purchase is never received here, so purchase checks answer noPurchaseMade. The shop's
// catalogue is the client's Resources/ShopData.json; its prices and rewards are charged and given here.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;

public class GameServer
{
	static readonly string[] kBalances = { "freeSalvage", "paidSalvage", "freeCrashCoin", "paidCrashCoin", "droidPart" };
	static readonly string[] kUpdatable = { "offensiveShipId", "droidSquads", "labDroidId", "droidSlots", "achievementStats", "settings", "flags" };

	static readonly Dictionary<string, JsonObject> _players = new Dictionary<string, JsonObject>();

	/// <summary>Handles one request (route and JSON body) and returns the JSON reply.</summary>
	public string Handle(string route, string body)
	{
		var request = JsonNode.Parse(body).AsObject();
		string token = (string)request["clientToken"];
		JsonObject player;
		JsonObject reply;
		if (route == "login")
		{
			if (token == null || !_players.TryGetValue(token, out player))
			{
				token = Guid.NewGuid().ToString("N");
				player = new JsonObject { ["clientToken"] = token, ["deviceId"] = request["deviceId"]?.DeepClone(), ["level"] = 1L, ["exp"] = 0L, ["inventory"] = new JsonArray() };
				_players[token] = player;
			}
			reply = Reply("successful", player.DeepClone());
		}
		else if (token == null || !_players.TryGetValue(token, out player))
		{
			reply = Reply("playerNotFound", null);
		}
		else if (route == "update" && request["player"] is JsonObject update)
		{
			reply = Change(player, changes => Update(player, changes, update));
		}
		else if (route == "settings" && request["settings"] is JsonObject settings)
		{
			player["settings"] = settings.DeepClone();
			reply = Reply("successful", new JsonObject { ["settings"] = settings.DeepClone() });
		}
		else if (route == "shopBuy")
		{
			reply = Change(player, update => ShopBuy(player, update, (string)request["bundleId"]));
		}
		else if (route == "appraiseCrystal")
		{
			reply = Change(player, update => Appraise(player, update, (int)request["slot"]));
		}
		else if (route == "claimCrystal")
		{
			reply = Change(player, update => ClaimCrystal(player, update, (int)request["slot"], (long)request["crashCoin"]));
		}
		else if (route == "claimQuest")
		{
			reply = Change(player, update => ClaimQuest(player, update));
		}
		else if (route == "buyDroid")
		{
			reply = Change(player, update => BuyDroid(player, update, (string)request["packId"]));
		}
		else if (route == "rankings")
		{
			reply = Rankings(player);
		}
		else if (route == "startMission")
		{
			// One of each consumable is spent, its stack deleted when none is left; the ship starts
			// with the health it has.
			var changes = new JsonObject { ["inventory"] = new JsonArray(), ["deleted"] = new JsonArray() };
			foreach (var id in request["consumables"]?.AsArray() ?? new JsonArray())
			{
				var stack = Item(player, (long)id, "Consumable")?.DeepClone();
				if (stack != null && (long)stack["amount"] > 1)
				{
					stack["amount"] = (long)stack["amount"] - 1;
					changes["inventory"].AsArray().Add(stack);
				}
				else if (stack != null)
				{
					changes["deleted"].AsArray().Add(id.DeepClone());
				}
			}
			Merge(player, changes);
			var mission = new JsonObject { ["levelId"] = request["levelId"]?.DeepClone(), ["storyMissionDetails"] = new JsonObject { ["startingShipHealth"] = OffensiveShip(player)?["health"]?.DeepClone() ?? 0 } };
			player["currentMission"] = mission;
			changes["currentMission"] = mission.DeepClone();
			reply = Reply("successful", changes);
		}
		else if (route == "endMission" && player["currentMission"] == null)
		{
			reply = Reply("notInMission", null);
		}
		else if (route == "endMission")
		{
			// The ship keeps the health it ended with; salvage rewards are added to the free salvage.
			// A win completes the level and gives player and ship its experience; a loss marks a
			// level not yet completed defeated.
			string levelId = (string)player["currentMission"]["levelId"] ?? string.Empty;
			bool success = (bool?)request["success"] ?? false;
			long exp = success ? Level(levelId)?["expReward"]?.GetValue<long>() ?? 0 : 0;
			var states = player["missionStates"] as JsonObject ?? new JsonObject();
			player["missionStates"] = states;
			states[levelId] = success || (string)states[levelId] == "Completed" ? "Completed" : "Defeated";
			player["exp"] = ((long?)player["exp"] ?? 0) + exp;
			long salvage = 0;
			foreach (var reward in request["rewards"]?.AsArray() ?? new JsonArray())
			{
				if ((string)reward["item"] == "salvage") salvage += (long)reward["amount"];
			}
			player["freeSalvage"] = ((long?)player["freeSalvage"] ?? 0) + salvage;
			var ship = OffensiveShip(player);
			if (ship != null)
			{
				ship["health"] = (long)(double)request["health"];
				ship["exp"] = ((long?)ship["exp"] ?? 0) + exp;
			}
			player.Remove("currentMission");
			var changes = new JsonObject { ["freeSalvage"] = player["freeSalvage"].DeepClone(), ["exp"] = player["exp"].DeepClone(), ["missionStates"] = states.DeepClone(), ["inventory"] = new JsonArray(ship?.DeepClone()) };
			reply = Reply("successful", changes);
			reply["playerExpGain"] = exp;
			reply["shipExpGain"] = ship != null ? exp : 0;
			reply["salvageGain"] = salvage;
			reply["crystalObtained"] = request["crystalObtained"]?.DeepClone();
		}
		else if (route == "purchase")
		{
			reply = Reply("noPurchaseMade", null);
		}
		else
		{
			reply = Reply("error", null);
		}
		return reply.ToJsonString();
	}

	/// <summary>
	/// Sets fields of the profile of the player with the token, as the game's operators would; only
	/// a test's own call sets them. Returns the reply an update gets.
	/// </summary>
	public static string Fund(string clientToken, string player)
	{
		var update = JsonNode.Parse(player).AsObject();
		Merge(_players[clientToken], update);
		return Reply("successful", update).ToJsonString();
	}

	/// <summary>
	/// Takes only what the game itself sends through update: settings, flags, stats, squads, lab
	/// droid, droid slots, the active ship, changes of ships the player owns, and balances lowered
	/// by spending. Anything else, or a raised balance, is refused.
	/// </summary>
	static string Update(JsonObject player, JsonObject changes, JsonObject update)
	{
		foreach (var field in update)
		{
			bool allowed = Array.IndexOf(kBalances, field.Key) >= 0 ? (long)field.Value <= ((long?)player[field.Key] ?? 0)
				: field.Key == "inventory" ? field.Value.AsArray().All(ship => Item(player, (long)ship["id"], "Ship") != null)
				: Array.IndexOf(kUpdatable, field.Key) >= 0;
			if (!allowed)
			{
				return "invalidData";
			}
			changes[field.Key] = field.Value?.DeepClone();
		}
		return "successful";
	}

	/// <summary>
	/// Runs a change that fills an update and answers a status; a successful update is stored and
	/// sent back.
	/// </summary>
	static JsonObject Change(JsonObject player, Func<JsonObject, string> change)
	{
		var update = new JsonObject();
		string status = change(update);
		if (status != "successful")
		{
			return Reply(status, null);
		}
		Merge(player, update);
		return Reply(status, update);
	}

	static string ShopBuy(JsonObject player, JsonObject update, string bundleId)
	{
		string file = Path.Combine(AppContext.BaseDirectory, "Resources", "ShopData.json");
		var bundle = File.Exists(file) ? JsonNode.Parse(File.ReadAllText(file))["bundles"]?[bundleId ?? string.Empty] : null;
		if (bundle == null)
		{
			return "invalidBundleId";
		}
		var cost = bundle["cost"];
		if (cost != null && !Pay(player, update, (string)cost["item"], (long)cost["amount"]))
		{
			return "notEnoughResources";
		}
		foreach (var reward in bundle["reward"]?.AsArray() ?? new JsonArray())
		{
			Give(player, update, (string)reward["item"], (long)reward["amount"]);
		}
		return "successful";
	}

	/// <summary>
	/// Charges the price of the droid pack (its "droidRotation" entry in the client's
	/// Resources/ShopData.json) and gives one of the pack's droids, picked at random, at level 1.
	/// </summary>
	static string BuyDroid(JsonObject player, JsonObject update, string packId)
	{
		string file = Path.Combine(AppContext.BaseDirectory, "Resources", "ShopData.json");
		JsonNode pack = null;
		foreach (var entry in File.Exists(file) ? JsonNode.Parse(File.ReadAllText(file))["droidRotation"].AsArray() : new JsonArray())
		{
			if ((string)entry["id"] == packId) pack = entry;
		}
		var droids = pack?["droids"]?.AsArray();
		if (droids == null || droids.Count == 0)
		{
			return "invalidBundleId";
		}
		var cost = pack["cost"];
		if (cost != null && !Pay(player, update, (string)cost["item"], (long)cost["amount"]))
		{
			return "notEnoughResources";
		}
		long nextId = 1;
		foreach (var entry in player["inventory"] as JsonArray ?? new JsonArray())
		{
			nextId = Math.Max(nextId, (long)entry["id"] + 1);
		}
		string droid = (string)droids[Random.Shared.Next(droids.Count)];
		update["inventory"] = new JsonArray { new JsonObject { ["id"] = nextId, ["type"] = "Droid", ["gameData"] = droid, ["level"] = 1, ["exp"] = 0 } };
		return "successful";
	}

	/// <summary>
	/// Takes the amount from the free balance first, then the paid one; droid parts have one
	/// balance.
	/// </summary>
	static bool Pay(JsonObject player, JsonObject update, string item, long amount)
	{
		if (item == "droidPart")
		{
			long parts = (long?)player["droidPart"] ?? 0;
			if (parts < amount)
			{
				return false;
			}
			update["droidPart"] = parts - amount;
			return true;
		}
		string kind = item == "crashCoin" ? "CrashCoin" : item == "salvage" ? "Salvage" : null;
		if (kind == null)
		{
			return false;
		}
		long free = (long?)player["free" + kind] ?? 0;
		long paid = (long?)player["paid" + kind] ?? 0;
		if (free + paid < amount)
		{
			return false;
		}
		long fromFree = Math.Min(free, amount);
		update["free" + kind] = free - fromFree;
		update["paid" + kind] = paid - (amount - fromFree);
		return true;
	}

	/// <summary>
	/// Currencies go to the free balance; anything else adds to the stack of that consumable.
	/// </summary>
	static void Give(JsonObject player, JsonObject update, string item, long amount)
	{
		if (item == "crashCoin" || item == "salvage")
		{
			string key = item == "crashCoin" ? "freeCrashCoin" : "freeSalvage";
			update[key] = ((long?)update[key] ?? (long?)player[key] ?? 0) + amount;
			return;
		}
		var inventory = player["inventory"] as JsonArray ?? new JsonArray();
		JsonNode stack = null;
		long nextId = 1;
		foreach (var entry in inventory)
		{
			nextId = Math.Max(nextId, (long)entry["id"] + 1);
			if ((string)entry["type"] == "Consumable" && (string)entry["gameData"] == item)
			{
				stack = entry.DeepClone();
			}
		}
		stack = stack ?? new JsonObject { ["id"] = nextId, ["type"] = "Consumable", ["gameData"] = item, ["amount"] = 0L };
		stack["amount"] = (long)stack["amount"] + amount;
		var items = update["inventory"] as JsonArray ?? new JsonArray();
		update["inventory"] = items;
		items.Add(stack);
	}

	/// <summary>
	/// Grants the loot of a completed, unclaimed active quest (its template in the client's
	/// Resources/GameData.json "QuestData") and makes the next template in that list the new active quest.
	/// </summary>
	static string ClaimQuest(JsonObject player, JsonObject update)
	{
		var quest = player["activeQuest"];
		string file = Path.Combine(AppContext.BaseDirectory, "Resources", "GameData.json");
		var templates = File.Exists(file) ? JsonNode.Parse(File.ReadAllText(file))["QuestData"]?.AsObject() : null;
		if (quest == null || !((bool?)quest["completed"] ?? false) || ((bool?)quest["claimed"] ?? false) || templates == null || !templates.ContainsKey((string)quest["questKey"] ?? string.Empty))
		{
			return "invalidData";
		}
		var keys = new List<string>();
		foreach (var entry in templates)
		{
			keys.Add(entry.Key);
		}
		string key = (string)quest["questKey"];
		foreach (var reward in templates[key]["loot"]?.AsArray() ?? new JsonArray())
		{
			Give(player, update, (string)reward["item"], (long)reward["amount"]);
		}
		string nextKey = keys[(keys.IndexOf(key) + 1) % keys.Count];
		var next = templates[nextKey];
		string difficulty = (string)next["difficulty"] ?? "easy";
		update["activeQuest"] = new JsonObject
		{
			["questKey"] = nextKey, ["statName"] = next["stat"]?.DeepClone(), ["difficulty"] = char.ToUpper(difficulty[0]) + difficulty.Substring(1).ToLower(),
			["quantity"] = 0, ["sector"] = 0, ["active"] = true, ["completed"] = false, ["claimed"] = false, ["unlocked"] = true
		};
		return "successful";
	}

	static JsonNode FindCrystal(JsonObject player, int slot)
	{
		foreach (var entry in player["inventory"] as JsonArray ?? new JsonArray())
		{
			if ((string)entry["type"] == "BlueCrystal" && ((int?)entry["slot"] ?? 0) == slot && !string.IsNullOrEmpty((string)entry["gameData"]))
			{
				return entry;
			}
		}
		return null;
	}

	/// <summary>
	/// Starts the analysis of the crystal in the slot, one at a time; it ends after the crystal's
	/// appraisalSeconds.
	/// </summary>
	static string Appraise(JsonObject player, JsonObject update, int slot)
	{
		var crystal = FindCrystal(player, slot);
		if (crystal == null)
		{
			return "invalidCrystal";
		}
		foreach (var entry in player["inventory"].AsArray())
		{
			if ((string)entry["type"] == "BlueCrystal" && ((bool?)entry["appraising"] ?? false))
			{
				return "alreadyAppraising";
			}
		}
		long seconds = (long?)crystal["appraisalSeconds"] ?? 0;
		var changed = crystal.DeepClone();
		changed["appraising"] = true;
		changed["remainingSeconds"] = seconds;
		changed["appraisalEnd"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds() + seconds;
		update["inventory"] = new JsonArray { changed };
		return "successful";
	}

	/// <summary>
	/// Takes a crystal whose analysis has ended, or one still analysed when crash coin is paid to
	/// finish it; its slot is left empty.
	/// </summary>
	static string ClaimCrystal(JsonObject player, JsonObject update, int slot, long crashCoin)
	{
		var crystal = FindCrystal(player, slot);
		if (crystal == null || !((bool?)crystal["appraising"] ?? false))
		{
			return "invalidCrystal";
		}
		bool done = ((long?)crystal["appraisalEnd"] ?? 0) <= DateTimeOffset.UtcNow.ToUnixTimeSeconds();
		if (!done && (crashCoin <= 0 || !Pay(player, update, "crashCoin", crashCoin)))
		{
			return crashCoin <= 0 ? "notReady" : "notEnoughCrashCoins";
		}
		update["inventory"] = new JsonArray { new JsonObject { ["id"] = crystal["id"].DeepClone(), ["type"] = "BlueCrystal", ["gameData"] = "", ["slot"] = slot } };
		return "successful";
	}

	/// <summary>
	/// The leaderboards of every player who has a dogfight score, best first, with the asking
	/// player's own scores.
	/// </summary>
	JsonObject Rankings(JsonObject player)
	{
		var reply = Reply("successful", null);
		foreach (string side in new[] { "offensive", "defensive" })
		{
			var ranked = new List<JsonObject>();
			foreach (var other in _players.Values)
			{
				if (other["offensiveScore"] != null || other["defensiveScore"] != null)
				{
					ranked.Add(other);
				}
			}
			ranked.Sort((a, b) => ((long?)b[side + "Score"] ?? 0).CompareTo((long?)a[side + "Score"] ?? 0));
			var entries = new JsonArray();
			for (int i = 0; i < ranked.Count; i++)
			{
				entries.Add(new JsonObject
				{
					["friendCode"] = ranked[i]["friendCode"]?.DeepClone(),
					["name"] = ranked[i]["name"]?.DeepClone(),
					["level"] = ranked[i]["level"]?.DeepClone(),
					["score"] = (long?)ranked[i][side + "Score"] ?? 0,
					["rank"] = i + 1
				});
			}
			reply[side] = entries;
			reply[side + "Score"] = (long?)player[side + "Score"] ?? 0;
		}
		return reply;
	}

	static JsonNode Item(JsonObject player, long id, string type)
	{
		foreach (var item in player["inventory"] as JsonArray ?? new JsonArray())
		{
			if ((long)item["id"] == id && (string)item["type"] == type) return item;
		}
		return null;
	}

	/// <summary>The story level of the client's Resources/GameData.json "levels", or null.</summary>
	static JsonNode Level(string levelId)
	{
		string file = Path.Combine(AppContext.BaseDirectory, "Resources", "GameData.json");
		foreach (var level in File.Exists(file) ? JsonNode.Parse(File.ReadAllText(file))["levels"]?.AsArray() ?? new JsonArray() : new JsonArray())
		{
			if ((string)level["id"] == levelId) return level;
		}
		return null;
	}

	static JsonObject OffensiveShip(JsonObject player)
	{
		foreach (var item in player["inventory"] as JsonArray ?? new JsonArray())
		{
			if ((string)item["type"] == "Ship" && (long?)item["id"] == (long?)player["offensiveShipId"]) return item.AsObject();
		}
		return null;
	}

	static JsonObject Reply(string status, JsonNode player)
	{
		var reply = new JsonObject { ["status"] = status, ["serverTime"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds() };
		if (player != null)
		{
			reply["player"] = player;
		}
		return reply;
	}

	/// <summary>
	/// Inventory items are replaced by "id" and removed by the ids in "deleted"; the keys of an
	/// object are merged into the stored object; every other key replaces the stored value.
	/// </summary>
	static void Merge(JsonObject player, JsonObject update)
	{
		var inventory = player["inventory"] as JsonArray ?? new JsonArray();
		player["inventory"] = inventory;
		foreach (var field in update)
		{
			if (field.Key == "inventory")
			{
				foreach (var item in field.Value.AsArray())
				{
					Remove(inventory, (long)item["id"]);
					inventory.Add(item.DeepClone());
				}
			}
			else if (field.Key == "deleted")
			{
				foreach (var id in field.Value.AsArray())
				{
					Remove(inventory, (long)id);
				}
			}
			else if (field.Value is JsonObject nested && player[field.Key] is JsonObject stored)
			{
				foreach (var entry in nested)
				{
					stored[entry.Key] = entry.Value?.DeepClone();
				}
			}
			else
			{
				player[field.Key] = field.Value?.DeepClone();
			}
		}
	}

	static void Remove(JsonArray inventory, long id)
	{
		for (int i = inventory.Count - 1; i >= 0; i--)
		{
			if ((long)inventory[i]["id"] == id)
			{
				inventory.RemoveAt(i);
			}
		}
	}
}
