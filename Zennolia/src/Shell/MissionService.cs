using System;
using System.Collections.Generic;
using WyrmTale;

namespace Shell
{
	/// <summary>
	/// Tells the server a story mission starts (with the consumables it spends) and how it ended;
	/// the callbacks get (reached the server, reply), and the reply's player changes are folded into
	/// the player data: the start reply's after its callback, which looks up the spent consumables,
	/// the end reply's before it.
	/// </summary>
	public class MissionService : BaseService, IMissionService
	{
		[Inject] public IPlayerDataService playerDataService { get; set; }

		public void RequestStartMission(string levelId, long[] consumables, Action<bool, JSON> callback)
		{
			Network.Instance.Post("startMission", new JSON { {"levelId", levelId}, {"consumables", consumables} }, (result, response) => { callback(result, response); Reply(result, response, delegate { }); });
		}

		public void RequestEndMission(bool wasSuccessful, float health, List<InventoryItemTemplate> rewards, List<string> killedEntities, bool didFindCrystal, Action<bool, JSON> callback)
		{
			JSON[] loot = rewards.ConvertAll(reward => (JSON)reward).ToArray();
			Network.Instance.Post("endMission", new JSON { {"success", wasSuccessful}, {"health", health}, {"rewards", loot}, {"kills", killedEntities.ToArray()}, {"crystalObtained", didFindCrystal} }, (result, response) => Reply(result, response, callback));
		}

		protected void Reply(bool result, JSON response, Action<bool, JSON> callback)
		{
			if (result)
			{
				playerDataService.HandlePlayerUpdated(response);
			}
			callback(result, response);
		}
	}
}
