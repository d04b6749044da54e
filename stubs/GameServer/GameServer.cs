// Stands in for the game's server, the far end of Shell.Network: it keeps each player's profile
// as JSON, made empty at the first login, changes it only as the requests ask (profile updates, settings,
// the start and end of a story mission), and answers from it.
// A store purchase is never received here, so purchase checks answer noPurchaseMade.
using System;
using System.Collections.Generic;
using System.Text.Json.Nodes;

public class GameServer
{
	readonly Dictionary<string, JsonObject> _players = new Dictionary<string, JsonObject>();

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
				player = new JsonObject { ["clientToken"] = token, ["deviceId"] = request["deviceId"]?.DeepClone(), ["level"] = 1, ["exp"] = 0, ["inventory"] = new JsonArray() };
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
			Merge(player, update);
			reply = Reply("successful", update.DeepClone());
		}
		else if (route == "settings" && request["settings"] is JsonObject settings)
		{
			player["settings"] = settings.DeepClone();
			reply = Reply("successful", new JsonObject { ["settings"] = settings.DeepClone() });
		}
		else if (route == "startMission")
		{
			// The consumables are spent; the ship starts with the health it has.
			var deleted = request["consumables"]?.DeepClone() ?? new JsonArray();
			Merge(player, new JsonObject { ["deleted"] = deleted.DeepClone() });
			var mission = new JsonObject { ["levelId"] = request["levelId"]?.DeepClone(), ["storyMissionDetails"] = new JsonObject { ["startingShipHealth"] = OffensiveShip(player)?["health"]?.DeepClone() ?? 0 } };
			player["currentMission"] = mission;
			reply = Reply("successful", new JsonObject { ["currentMission"] = mission.DeepClone(), ["deleted"] = deleted });
		}
		else if (route == "endMission")
		{
			// The ship keeps the health it ended with; salvage rewards are added to the free salvage.
			long salvage = 0;
			foreach (var reward in request["rewards"]?.AsArray() ?? new JsonArray())
			{
				if ((string)reward["item"] == "salvage") salvage += (long)reward["amount"];
			}
			player["freeSalvage"] = ((long?)player["freeSalvage"] ?? 0) + salvage;
			var ship = OffensiveShip(player);
			if (ship != null) ship["health"] = (long)(double)request["health"];
			player.Remove("currentMission");
			var changes = new JsonObject { ["freeSalvage"] = player["freeSalvage"].DeepClone(), ["inventory"] = new JsonArray(ship?.DeepClone()) };
			reply = Reply("successful", changes);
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
	/// Inventory items are replaced by "id" and removed by the ids in "deleted"; every other key
	/// replaces the stored value.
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
